/*
 * Three DecalableObj subclasses that redirect decals hitting them onto other objects: a dynamic
 * decoration's object, a physical decoration's object, or randomly chosen cloth pieces of a rope
 * decoration. Each keeps at most one DecalControllerBehaviour per decal type per target, creating
 * it on that type's first instruction and reusing it after that. Each removes itself as soon as
 * its linked decoration is gone, and does nothing when the user has decals turned off. The Shoot
 * overrides turn a shot into a blood decal at the hit point, colored by the limb's circulation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utility
{
    public class LinkedDynamicDecor : DecalableObj
    {
        public DynamicDecoration Linked;
        /// <summary>
        /// With no limb set, the shot leaves no decal. Otherwise the limb's blood decal is placed
        /// at the hit point, using the circulation-computed color of its original blood type at
        /// full size.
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
            // Once the linked decoration is gone, the component destroys itself and returns before
            // touching it.
            if(Linked == null)
            {
                Destroy(this);
                return;
            }
            if (!UserPreferenceManager.Current.Decals)
            {
                return;
            }
            // Decals are skipped when the decoration is flagged clean, inactive or not in alt
            // mode, so hidden objects stay unmarked.
            if (!Linked.shouldBeDirty) return;
            if (!Linked.IsActive || !Linked.IsinAltMod) return;
            // The first instruction of each decal type adds a controller to the decoration object;
            // later ones go to that controller.
            if (!decalControllers.Any(e => e.DecalDescriptor == instruction.type))
            {
                DecalControllerBehaviour controller = Linked._obj.gameObject.AddComponent<DecalControllerBehaviour>();
                controller.DecalDescriptor = instruction.type;
                controller.Decal(instruction);
                decalControllers.Add(controller);
            }
            else
            {
                decalControllers.First(e => e.DecalDescriptor == instruction.type).Decal(instruction);
            }
        }
    }
    public class LinkedPhysDecor : DecalableObj
    {
        public PhysDecoration linked;
        /// <summary>
        /// Unlike the dynamic variant, this class has no dirty or active check and does not
        /// override Shoot.
        /// </summary>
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
            
            if (!decalControllers.Any(e => e.DecalDescriptor == instruction.type))
            {
                DecalControllerBehaviour controller = linked._obj.gameObject.AddComponent<DecalControllerBehaviour>();
                controller.DecalDescriptor = instruction.type;
                controller.Decal(instruction);
                decalControllers.Add(controller);
            }
            else
            {
                decalControllers.First(e => e.DecalDescriptor == instruction.type).Decal(instruction);
            }
        }
    }
    public class LinkedRopeDecor : DecalableObj
    {
        public UtilityMethods.RopeDecorManager linked;
        /// <summary>
        /// Maps each cloth rigidbody to its own controllers, so each piece keeps one controller per
        /// decal type.
        /// </summary>
        private Dictionary<Rigidbody2D, HashSet<DecalControllerBehaviour>> pieceControllers = new Dictionary<Rigidbody2D, HashSet<DecalControllerBehaviour>>();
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
            // Integer Random.Range excludes its maximum, so 1 to 3 pieces are picked. The same
            // piece can be drawn twice and then gets the decal twice.
            var picks = UnityEngine.Random.Range(1, 4);
            for (int i = 0; i < picks; i++)
            {
                var piece = linked.clothPieces.PickRandom();
                HashSet<DecalControllerBehaviour> controllers;
                // Creates the piece's empty set on first use, so the fetch below always finds one.
                if (!pieceControllers.ContainsKey(piece))
                {
                    pieceControllers.Add(piece, new HashSet<DecalControllerBehaviour>());
                }
                pieceControllers.TryGetValue(piece, out controllers);
                if (!controllers.Any(e => e.DecalDescriptor == instruction.type))
                {
                    DecalControllerBehaviour controller = piece.gameObject.AddComponent<DecalControllerBehaviour>();
                    controller.DecalDescriptor = instruction.type;
                    controller.Decal(instruction);
                    controllers.Add(controller);
                }
                else
                {
                    controllers.First(e => e.DecalDescriptor == instruction.type).Decal(instruction);
                }
            }


        }
    }
}
