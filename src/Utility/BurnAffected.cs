/*
 * Drives a sprite's burn shader by writing "_Progress" every frame. The burn value either mirrors
 * a linked PhysicalBehaviour or is set by hand through NonCopyProg. One material, taken from the
 * "Crate" spawnable's prefab, is fetched on the first Start of any instance and kept in a static
 * field for all of them.
 */
using UnityEngine;

namespace Utility
{
    public class BurnAffected : MonoBehaviour
    {
        public float mult = 1f;
        public static Material Material;
        [SerializeField]
        private PhysicalBehaviour _phys;
        public bool Shouldcopy;
        public float NonCopyProg = 0;

        [SerializeField]
        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// Assigning null only switches copy mode off and keeps the previous _phys, while any other
        /// value switches it on.
        /// </summary>
        public PhysicalBehaviour LinkedPhys { get => _phys; set 
            {
                if(value == null)
                {
                    Shouldcopy = false;
                    return;
                }
                Shouldcopy = true;
                _phys = value;
            }
        } 
        /// <summary>
        /// Both sources are clamped to 0–1, and writes are ignored while mirroring a linked body.
        /// </summary>
        public float BurnProgress { get
            {
                if (Shouldcopy)
                    return Mathf.Clamp01(LinkedPhys.BurnProgress);
                else
                    return Mathf.Clamp01(NonCopyProg);
            } set
            {
                if (Shouldcopy)
                    return;
                else
                    NonCopyProg = value;
            }
        }
        private void Start()
        {
            if (Material == null)
            {
                Material = ModAPI.FindSpawnable("Crate").Prefab.GetComponent<SpriteRenderer>().material;
            }
            spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            spriteRenderer.material = Material;
        }

        private void Update()
        {
            // mult is applied after the clamp, so progress 0.8 with mult 1.5 sends 1.2 to the
            // shader.
            spriteRenderer.material.SetFloat("_Progress", BurnProgress * mult);
        }
    }
}
