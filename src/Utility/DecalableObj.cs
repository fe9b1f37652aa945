using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Base of components that take the host game's "Shot" and "Decal" messages for a limb.
    /// </summary>
    public class DecalableObj : MonoBehaviour
    {
        public LimbBehaviour limb;
        public List<DecalControllerBehaviour> decalControllers = new List<DecalControllerBehaviour>();

        protected virtual void Awake()
        {
            limb = GetComponent<LimbBehaviour>();
        }

        /// <summary>
        /// Receiver of the host game's "Shot" message.
        /// </summary>
        protected void Shot(Shot shot)
        {
            Shoot(shot);
        }

        public virtual void Shoot(Shot shot)
        {
        }

        /// <summary>
        /// Receiver of the host game's "Decal" message.
        /// </summary>
        public virtual void Decal(DecalInstruction instruction)
        {
        }
    }
}
