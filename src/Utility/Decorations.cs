using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Carries decals from a limb onto the object of a DynamicDecoration.
    /// </summary>
    public class LinkedDynamicDecor : DecalableObj
    {
        public DynamicDecoration Linked;
        /// <summary>
        /// A shot leaves a blood decal colored from the limb's circulation and original blood type;
        /// without a limb nothing happens.
        /// </summary>
        public override void Shoot(Shot shot)
        {
            if (limb != null)
            {
                Color computedColor = limb.CirculationBehaviour.GetComputedColor(limb.GetOriginalBloodType().Color);
                this.Decal(new DecalInstruction(this.limb.BloodDecal, shot.point, computedColor, 1f));
            }
        }
        public override void Decal(DecalInstruction instruction)
        {
            // Removes itself once its decoration is gone.
            if(Linked == null)
            {
                Destroy(this);
                return;
            }
            if (!UserPreferenceManager.Current.Decals)
            {
                return;
            }
            if (!Linked.shouldBeDirty) return;
            // Decals land only while the decoration is active, in alt mode and allowed to get
            // dirty.
            if (!Linked.IsActive || !Linked.IsinAltMod) return;
            // The first instruction of each decal type adds a controller to the decoration object;
            // later ones go to that controller.
            bool flag = !decalControllers.Any((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type);
            if (flag)
            {
                DecalControllerBehaviour component = Linked._obj.gameObject.AddComponent<DecalControllerBehaviour>();
                component.DecalDescriptor = instruction.type;
                component.Decal(instruction);
                decalControllers.Add(component);
            }
            else
            {
                decalControllers.First((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type).Decal(instruction);
            }
        }
    }
    /// <summary>
    /// Like LinkedDynamicDecor but for a PhysDecoration, with no active, mode or dirty checks.
    /// </summary>
    public class LinkedPhysDecor : DecalableObj
    {
        public PhysDecoration linked;
        public override void Decal(DecalInstruction instruction)
        {
            // Releasing the decoration destroys the PhysDecoration, so this component removes
            // itself at the next decal.
            if (linked == null)
            {
                Destroy(this);
                return;
            }
            if (!UserPreferenceManager.Current.Decals)
            {
                return;
            }
            
            bool flag = !decalControllers.Any((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type);
            if (flag)
            {
                DecalControllerBehaviour component = linked._obj.gameObject.AddComponent<DecalControllerBehaviour>();
                component.DecalDescriptor = instruction.type;
                component.Decal(instruction);
                decalControllers.Add(component);
            }
            else
            {
                decalControllers.First((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type).Decal(instruction);
            }
        }
    }
    /// <summary>
    /// Spreads each decal over random cloth pieces of a RopeDecorManager.
    /// </summary>
    public class LinkedRopeDecor : DecalableObj
    {
        public UtilityMethods.RopeDecorManager linked;
        private Dictionary<Rigidbody2D, HashSet<DecalControllerBehaviour>> piecedic = new Dictionary<Rigidbody2D, HashSet<DecalControllerBehaviour>>();
        public override void Shoot(Shot shot)
        {
            if(limb != null)
            {
                Color computedColor = limb.CirculationBehaviour.GetComputedColor(limb.GetOriginalBloodType().Color);
                this.Decal(new DecalInstruction(this.limb.BloodDecal, shot.point, computedColor, 1f));
            }
        }
        public override void Decal(DecalInstruction instruction)
        {
            if (linked == null)
            {
                Destroy(this);
                return;
            }
            if (!UserPreferenceManager.Current.Decals)
            {
                return;
            }
            if (!linked.shouldbeDirty) return;
            // Integer Random.Range excludes the max, so 1 to 3 picks are made; the same piece may
            // come up twice.
            var iter = UnityEngine.Random.Range(1, 4);
            for (int i = 0; i < iter; i++)
            {
                var rand = linked.clothPieces.PickRandom();
                HashSet<DecalControllerBehaviour> piece;
                // Each piece tracks its own controllers, so a decal type already on one piece can
                // still be added to another.
                if (!piecedic.ContainsKey(rand))
                {
                    HashSet<DecalControllerBehaviour> decalControllerBehaviours = new HashSet<DecalControllerBehaviour>();
                    piecedic.Add(rand, decalControllerBehaviours);
                }
                piecedic.TryGetValue(rand, out piece);
                bool flag = !piece.Any((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type);
                if (flag)
                {
                    DecalControllerBehaviour component = rand.gameObject.AddComponent<DecalControllerBehaviour>();
                    component.DecalDescriptor = instruction.type;
                    component.Decal(instruction);
                    piece.Add(component);
                }
                else
                {
                    piece.First((DecalControllerBehaviour e) => e.DecalDescriptor == instruction.type).Decal(instruction);
                }
            }


        }
    }
}
