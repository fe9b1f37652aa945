/*
 * Data holder tying a segment's Rigidbody2D and Collider2D to the RBLine that made it.
 */
using UnityEngine;

namespace Utility
{
    public class RBSegment : MonoBehaviour
    {
        public RBLine creator;
        public Rigidbody2D rg;
        public Collider2D coll;
    }
}
