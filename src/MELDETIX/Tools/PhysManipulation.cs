/*
 * Returns a PhysicalBehaviour to a usable state after it was disintegrated or stuck. It undoes
 * stab joints and penetrations, removes any freeze component, and re-enables child colliders,
 * renderers, rigidbodies and the selection outline. It also empties a private collision-stay
 * buffer through reflection helpers.
 */
using Utility;
using UnityEngine;

namespace MELDETIX.Tools
{
    public static class PhysManipulation
    {
        public static void ClearOnCollisionBuffer(PhysicalBehaviour physicalBehaviour)
        {
            // Entries are nulled in place, so the array keeps its length before being written
            // back.
            object[] onCollisionBuffer = UtilityMethods.GetField<PhysicalBehaviour, object[]>(physicalBehaviour, "onCollisionStayBuffer");
            for (int i = 0; i < onCollisionBuffer.Length; i++)
            {
                onCollisionBuffer[i] = null;
            }
            physicalBehaviour.SetFieldNonC("onCollisionStayBuffer", onCollisionBuffer);
        }
        public static void RestoreCompFromDisenteg(PhysicalBehaviour physical)
        {
            // Penetration cleanup is wrapped in a try so that a failure is only logged. The
            // re-enabling steps below still run.
            try
            {
                foreach (PhysicalBehaviour.Penetration penetration in physical.penetrations)
                {
                    physical.InvokeMethodRef("DestroyStabJoint", penetration);
                }
                // Each victim penetration is detached from both sides: it is deactivated, the
                // wound count drops, the stabber is forgotten, and the stabber's own list loses
                // it.
                foreach (PhysicalBehaviour.Penetration penetration in physical.victimPenetrations)
                {
                    penetration.Active = false;
                    physical.stabWoundCount--;
                    physical.beingStabbedBy.Remove(penetration.Stabber);
                    penetration.Stabber.penetrations.Remove(penetration);
                    physical.InvokeMethodRef("UndoPenetrationNoCollision", penetration);
                }
                // The list is cleared only after the loop, since it cannot be changed while being
                // enumerated.
                physical.victimPenetrations.Clear();
            }
            catch (System.Exception e)
            {
                Debug.LogError(physical.name + " " + e);
            }
            if (physical.gameObject.TryGetComponent<FreezeBehaviour>(out FreezeBehaviour freezeBehaviour))
            {
                freezeBehaviour.Destroy(0f);
            }
            Collider2D[] colliders = physical.gameObject.GetComponentsInChildren<Collider2D>();
            Renderer[] renderers = physical.gameObject.GetComponentsInChildren<Renderer>();
            Rigidbody2D[] rigidbodies = physical.gameObject.GetComponentsInChildren<Rigidbody2D>();
            foreach (Collider2D collider in colliders)
            {
                collider.enabled = true;
            }
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = true;
            }
            foreach (Rigidbody2D rigidbody in rigidbodies)
            {
                rigidbody.simulated = true;
            }
            if (physical.selectionOutlineObject != null)
            {
                physical.selectionOutlineObject.GetComponent<SpriteRenderer>().enabled = true;
            }
            // Clearing the buffer last drops any collision contacts recorded while the object was
            // disabled.
            ClearOnCollisionBuffer(physical);
        }
    }
}
