using UnityEngine;

namespace MELDETIX.Tools
{
    /// <summary>
    /// Vector and collider helpers for the tools.
    /// </summary>
    public static class ToolsMethod
    {
        /// <summary>
        /// The absolute value of each component.
        /// </summary>
        public static Vector3 GetModuleVector(Vector3 vector)
        {
            return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
        }

        public static Collider2D[] GetPersonColliders(PersonBehaviour person, bool includeInactive)
        {
            return person.GetComponentsInChildren<Collider2D>(includeInactive);
        }

        /// <summary>
        /// With ignore true the object's colliders stop colliding with the given ones; with false
        /// they collide again.
        /// </summary>
        public static void SetCollideWith(GameObject obj, Collider2D[] colliders, bool ignore)
        {
            foreach (Collider2D own in obj.GetComponentsInChildren<Collider2D>())
            {
                foreach (Collider2D other in colliders)
                {
                    Physics2D.IgnoreCollision(own, other, ignore);
                }
            }
        }
    }
}
