using UnityEngine;

namespace Utility
{
    /// <summary>
    /// The maker of a line of RBSegment bodies.
    /// </summary>
    public class RBLine : MonoBehaviour
    {
    }
}
