/*
 * Holds a decoration object frozen on a limb until the limb stops counting as alive, then detaches
 * it as free debris. Init switches its physics off, zeroes gravity and moves it to the Debris
 * layer. FixedUpdate watches the limb and starts TakeOff once, guarded by _inprog. TakeOff waits
 * the given seconds, restores physics, inherits the limb's velocity, unparents the object, pushes
 * it and finally removes this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace Utility
{
    public class PhysDecoration : AbstractDecor
    {
        public LimbBehaviour limb;
        [SkipSerialisation]
        public GameObject _obj;
        Rigidbody2D rg;

        float seconds;


        bool _inprog = false;
        /// <summary>
        /// The object must have a Rigidbody2D and a PhysicalBehaviour, because both are fetched
        /// without a null check.
        /// </summary>
        public void Init(LimbBehaviour Fromlimb, GameObject obj, float sec)
        {
            limb = Fromlimb;
            _obj = obj;
            seconds = sec;
            rg = _obj.GetComponent<Rigidbody2D>();
            rg.simulated = false;
            rg.gravityScale = 0;
            _obj.layer = LayerMask.NameToLayer("Debris");
            _obj.GetComponent<PhysicalBehaviour>().DisplayBloodDecals = true;
        }

        private void FixedUpdate()
        {
           if(_inprog)return;
            if (_obj != null && limb != null)
            {
                if (!limb.IsConsideredAlive)
                {
                    _inprog = true;
                    // The push direction is the limb's unit velocity, so a motionless limb gives a
                    // zero impulse.
                    StartCoroutine(TakeOff(limb.PhysicalBehaviour.rigidbody.velocity.normalized));
                }
               
            }
            else
            {
                Destroy(this);
            }

        }

        /// <summary>
        /// Starts the same detach from outside with an explicit impulse vector.
        /// </summary>
        public void TakeOffDecor(Vector3 force) => StartCoroutine(TakeOff(force));
        IEnumerator TakeOff(Vector3 force)
        {
            yield return new WaitForSeconds(seconds);
            rg.simulated =true;
            rg.gravityScale = 1;
            // The velocity is read after the delay, so it reflects the limb's motion at the moment
            // of release.
            rg.velocity = limb.PhysicalBehaviour.rigidbody.velocity;
            if(_obj.TryGetComponent(out UtilityMethods.DamagableLinked link))
            {
              Destroy(link);
            }
            _obj.transform.parent = null;
            var phys = _obj.GetComponent<PhysicalBehaviour>();
            phys.RecalculateMassBasedOnSize();
            phys.RefreshOutline();
            // The impulse is handed to UtilityMethods.DelayedFrameInvoke instead of being applied
            // at once.
            UtilityMethods.DelayedFrameInvoke(()=> phys.rigidbody.AddForce(force, ForceMode2D.Impulse));
            Utils.GetOrAddComponent<DebrisComponent>(_obj);
            // Only the component goes; the object stays in the scene as debris.
            Destroy(this);
        }
    }
}
