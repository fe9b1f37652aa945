/*
 * Static helpers for combat maths: scaling a base damage and rolling whether a hit is critical.
 */
using System;
using UnityEngine;

namespace MELDETIX.Tools
{
    public static class DamageUtility
    {
        // Метод для расчета урона
        public static float CalculateDamage(float baseDamage, float multiplier, bool isCritical)
        {
            // Example: base 10, multiplier 2 and a critical hit give 10 × 2 × 1.5 = 30.
            return baseDamage * multiplier * (isCritical ? 1.5f : 1f);
        }

        // Метод для проверки критического удара
        public static bool IsCriticalHit(float chance)
        {
            return UnityEngine.Random.value < chance;
        }
    }
}
