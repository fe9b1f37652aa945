/*
 * Empty MonoBehaviour base that DynamicDecoration and PhysDecoration derive from.
 */
using UnityEngine;
using MELDETIX.LimbRegrowth.Data;

namespace Utility
{
    public abstract class AbstractDecor : MonoBehaviour
    {

    }
}
