/*
 * Stores one color on a GameObject, white by default, for other code to read back.
 */
using UnityEngine;
using MELDETIX.LimbRegrowth.Data;

namespace Utility
{
    public class ColorSaverTag : MonoBehaviour
    {
        public Color ColorSaved = Color.white;
    }
}
