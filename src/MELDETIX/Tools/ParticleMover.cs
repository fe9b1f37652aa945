/*
 * Makes this object follow a Parent transform each frame, with position taken from an offset and,
 * optionally, scale and rotation copied from the parent. Update runs UpdateAll, and so does
 * OnEnable when a Parent is set. When Parent is gone, a coroutine starts once and destroys this
 * object after a delay, but only if DeleteAfterParentDestroy was assigned. With
 * DestroyOnParentDisable on, an inactive parent destroys it at once instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MELDETIX.Tools
{
    public class ParticleMover : MonoBehaviour
    {
        [SkipSerialisationAttribute]
        public Transform Parent;
        public Vector3 positionOffset;
        public Vector3 rotationOffset;
        public float scaleOffset = 1f;
        public bool RotationSync = true;
        public bool ScaleSync = true;
        public bool LossyScale = false;
        public bool Xlocked;
        public bool Ylocked;
        public bool Zlocked;

        public struct VectorLimits
        {
            public Vector3 max;
            public Vector3 min;
        }

        private VectorLimits scaleLimits;

        /// <summary>
        /// Assigning limits through this property is what switches clamping on.
        /// </summary>
        public VectorLimits ScaleLimits
        {
            set
            {
                this.scaleLimits = value;
                this.needScaleLimits = true;
            }
            get => this.scaleLimits;
        }

        public bool ScaleModule;
        public bool needScaleLimits;

        /// <summary>
        /// Write-only: assigning any value, zero included, arms destruction after the parent
        /// disappears.
        /// </summary>
        public float DeleteAfterParentDestroy
        {
            set
            {
                this.needDestroy = true;
                this.m_deleteAfterParentDestroy = value;
            }
        }

        private float m_deleteAfterParentDestroy;
        private bool destroyed;
        private bool needDestroy = false;
        public bool DestroyOnParentDisable;
        public bool PointOffset;

        private void OnEnable()
        {
            if (this.Parent != null)
            {
                this.UpdateAll();
            }
        }

        private void Update()
        {
            this.UpdateAll();
        }

        private void UpdateAll()
        {
            if (this.Parent == null)
            {
                if (!this.destroyed)
                {
                    // The destroyed flag set inside DestroyAction keeps this from starting a
                    // second coroutine on later frames.
                    base.StartCoroutine(this.DestroyAction());
                }
            }
            else
            {
                if (!this.Parent.gameObject.activeSelf && this.DestroyOnParentDisable)
                {
                    // No return follows, so this frame still positions the object.
                    Utility.UtilityMethods.Destroy(this.gameObject);
                }

                if (!this.PointOffset)
                {
                    // The offset is turned and scaled by this object's own transform, not the
                    // parent's, before it is added to the parent's position.
                    base.transform.position = this.Parent.position + base.transform.TransformVector(this.positionOffset);
                }
                else
                {
                    // Here the offset is a point in the parent's local space, and its z is then
                    // added once more in world space.
                    base.transform.position = this.Parent.TransformPoint(this.positionOffset) + new Vector3(0, 0, this.positionOffset.z);
                }

                if (this.ScaleSync)
                {
                    var calcScale = (this.LossyScale ? this.Parent.lossyScale : this.Parent.localScale) * this.scaleOffset;
                    if (this.needScaleLimits)
                    {
                        // Clamps to max first and then to min, so the min wins wherever it exceeds
                        // max. With max.x 2 and min.x 0.5, an x of 3 becomes 2 and an x of 0.2
                        // becomes 0.5.
                        calcScale = new Vector3(
                            calcScale.x > this.scaleLimits.max.x ? this.scaleLimits.max.x : calcScale.x,
                            calcScale.y > this.scaleLimits.max.y ? this.scaleLimits.max.y : calcScale.y,
                            calcScale.z > this.scaleLimits.max.z ? this.scaleLimits.max.z : calcScale.z);
                        calcScale = new Vector3(
                            calcScale.x < this.scaleLimits.min.x ? this.scaleLimits.min.x : calcScale.x,
                            calcScale.y < this.scaleLimits.min.y ? this.scaleLimits.min.y : calcScale.y,
                            calcScale.z < this.scaleLimits.min.z ? this.scaleLimits.min.z : calcScale.z);
                    }

                    if (this.ScaleModule)
                    {
                        base.transform.localScale = ToolsMethod.GetModuleVector(calcScale);
                    }
                    else
                    {
                        base.transform.localScale = calcScale;
                    }
                }

                if (this.RotationSync)
                {
                    // A locked axis keeps this object's current angle, and the others take the
                    // parent's angle plus the offset.
                    this.transform.eulerAngles = new Vector3(
                        this.Xlocked ? this.transform.eulerAngles.x : this.Parent.eulerAngles.x + this.rotationOffset.x,
                        this.Ylocked ? this.transform.eulerAngles.y : this.Parent.eulerAngles.y + this.rotationOffset.y,
                        this.Zlocked ? this.transform.eulerAngles.z : this.Parent.eulerAngles.z + this.rotationOffset.z);
                }
            }
        }

        private System.Collections.IEnumerator DestroyAction()
        {
            this.destroyed = true;
            // With no delay assigned, the coroutine only marks itself done and the object stays.
            if (this.needDestroy)
            {
                yield return new WaitForSeconds(this.m_deleteAfterParentDestroy);
                Destroy(this.gameObject);
            }
        }
    }
}
