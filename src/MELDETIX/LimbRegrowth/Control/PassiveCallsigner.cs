/*
 * Runs regrowth passively: a coroutine calls OnPassiveUpdate every PassiveTimeUpdate seconds, and
 * while no limb is mid-effect it asks RegrowCoreManager for one strategy step. Each limb reported
 * through OnRegrowthLimb enters _inRegrowth, which blocks further steps until its fade ends. The
 * fade swaps the bone texture for a transparent one and lowers _AcidProgress from 1, then restores
 * the texture, heals the other limbs and resets the person's vitals.
 */
#pragma warning disable CS1591
using MELDETIX.LimbRegrowth.ArrayFactory;
using MELDETIX.LimbRegrowth.Core;
using MELDETIX.LimbRegrowth.Logic;
using MELDETIX.LimbRegrowth.Misc;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELDETIX.LimbRegrowth.Control
{
    /// <summary>
    /// AbstractCallsigner для выполнения действий над пассивной регенерацией
    /// </summary>
    public class PassiveCallsigner : AbstractCallsigner
    {
        public override Type DestroyType => typeof(DisintegrateDestroyer);
        /// <summary>
        /// Each step waits at least one frame, since WaitForSeconds cannot resume within the same
        /// frame.
        /// </summary>
        public float T_ProgStep = 0.005f;
        public float A_ProgStep = 0.01f;
        public bool _applyEffect = true;
        /// <summary>
        /// A limb stays here from the start of RegrowthEffect to its end; while any is present,
        /// OnPassiveUpdate starts no step.
        /// </summary>
        public readonly List<LimbBehaviour> _inRegrowth = new List<LimbBehaviour>();
        private readonly Color _emptyColor = new Color(0, 0, 0, 0);
        protected override void Start()
        {
            // The loop never exits by itself; it ends when the coroutine's behaviour is destroyed
            // or its object is disabled.
            StartCoroutine(PassiveHandler());
            base.Start();
        }
        public virtual void OnPassiveUpdate()
        {
            if (_inRegrowth.Count == 0)
            {
                RegrowCoreManager.RegrowFromStrategy(this);
            }
        }
        private IEnumerator PassiveHandler()
        {
            while (true)
            {
                yield return new WaitForSeconds(PassiveTimeUpdate);
                OnPassiveUpdate();
            }
        }
        public override void OnRegrowthLimb(LimbBehaviour limbBehaviour, List<object> arg)
        {
            StartCoroutine(RegrowthEffect(limbBehaviour));
        }
        private IEnumerator RegrowthEffect(LimbBehaviour limbBehaviour)
        {
            _inRegrowth.Add(limbBehaviour);
            // The filter calls GetLimbToGrowArray once per limb; limbs outside that array are
            // healed both before and after the effect.
            foreach (var limb in Pers.Limbs.Where(l => !RegrowArrayFactory.GetLimbToGrowArray(this).Contains(l)))
            {
                RegrowCoreManager.LimbRestore(limb);
            }
            if (_applyEffect)
            {
                SpriteRenderer renderer = limbBehaviour.SkinMaterialHandler.renderer;
                Texture originalTexture = renderer.material.GetTexture("_BoneTex");
                // The blank texture matches the bone texture's size when it is a Texture2D; any
                // other texture type falls back to 128 by 128.
                Texture2D emptyTexture = new Texture2D(originalTexture is Texture2D tex2D ? tex2D.width : 128, originalTexture is Texture2D tex2D1 ? tex2D1.height : 128);
                // Every mip level is filled with the transparent _emptyColor, not just the top
                // one.
                for (int mipLevel = 0; mipLevel < emptyTexture.mipmapCount; mipLevel++)
                {
                    Color32[] pixels = emptyTexture.GetPixels32(mipLevel);
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = _emptyColor;
                    }
                    emptyTexture.SetPixels32(pixels, mipLevel);
                }
                emptyTexture.Apply();


                limbBehaviour.SkinMaterialHandler.ClearAllDamage();

                renderer.material.SetTexture("_BoneTex", emptyTexture);
                renderer.material.SetFloat("_AcidProgress", 1f);
                float progress = 0f;
                // Progress rises by A_ProgStep per wait while _AcidProgress falls from 1; with
                // 0.01 the value goes 1, 0.99, 0.98 and the loop ends after about 100 steps.
                while (progress < 1f)
                {
                    yield return new WaitForSeconds(T_ProgStep);
                    // A renderer destroyed meanwhile ends the fade, so the limb still leaves the list.
                    if (!renderer) break;
                    renderer.material.SetFloat("_AcidProgress", 1 - progress);
                    progress += A_ProgStep;
                }

                // The original bone texture is restored once the loop ends, and the blank one freed.
                if (renderer) renderer.material.SetTexture("_BoneTex", originalTexture);
                Destroy(emptyTexture);
            }
            else
            {
                limbBehaviour.SkinMaterialHandler.ClearAllDamage();
            }
            // Removing the limb here lets the next passive tick start another strategy step.
            _inRegrowth.Remove(limbBehaviour);
            foreach (var limb in Pers.Limbs.Where(l => !RegrowArrayFactory.GetLimbToGrowArray(this).Contains(l)))
            {
                RegrowCoreManager.LimbRestore(limb);
            }
            RegrowCoreManager.PersonRestore(Pers);
        }
    }
}
#pragma warning restore CS1591
