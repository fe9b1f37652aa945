/*
 * Tests four pieces: SharpObjectBeh lodging a blade in the soft bodies it overlaps, StabSimulator
 * turning a fast hit along the sharp axis into a penetration, OBJGripBehaviour, and
 * PhysManipulation's restore after disintegration. Blades are bare objects built by Blade and
 * wired up by hand in Sharp. Hit fakes the host's collision message with a contact at the blade's
 * tip. Each test checks the joints, collision ignoring, wound counts and messages that the code
 * leaves on the spawned human's limbs.
 */
using System.Collections.Generic;
using System.Linq;
using MELDETIX.Tools;
using ToolsAndWeapons;
using UnityEngine;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class SharpObjectTests : World
    {
        private readonly PersonBehaviour person;
        private readonly PhysicalBehaviour head;

        public SharpObjectTests()
        {
            person = HostGame.SpawnHuman(Vector2.zero);
            head = Limb(person, "Head").PhysicalBehaviour;
        }

        /// <summary>
        /// Records what the blade object is told.
        /// </summary>
        private sealed class Heard : MonoBehaviour
        {
            /// <summary>
            /// SendMessage reaches these private methods by name, so they must keep the names that
            /// the blade code sends.
            /// </summary>
            public readonly List<object> Messages = new List<object>();

            private void Lodged(Stabbing stabbing) => Messages.Add(stabbing);

            private void DislodgedBladeSharp(PhysicalBehaviour.Penetration penetration) => Messages.Add(penetration);
        }

        // A thin blade 0.4 long whose tip points down.
        private static PhysicalBehaviour Blade(Vector2 position, bool sharp = true)
        {
            GameObject blade = new GameObject("Blade");
            blade.transform.position = position;
            blade.AddComponent<Rigidbody2D>();
            blade.AddComponent<BoxCollider2D>().size = new Vector2(0.05f, 0.4f);
            PhysicalBehaviour physical = blade.AddComponent<PhysicalBehaviour>();
            // The sharp axis points down, with bounds -0.2 to 0.2 matching the collider's half
            // length, so the tip sits 0.2 below the centre.
            physical.Properties = new PhysicalProperties { Sharp = sharp, SharpAxes = new[] { new SharpAxis(new Vector2(0f, -1f), -0.2f, 0.2f) } };
            return physical;
        }

        private static SharpObjectBeh Sharp(PhysicalBehaviour blade)
        {
            SharpObjectBeh sharp = blade.gameObject.AddComponent<SharpObjectBeh>();
            // The component's blade and collider are set straight after it is added, before any
            // frame runs.
            sharp.PhysicalBehaviour = blade;
            sharp.SharpCollider = blade.GetComponent<Collider2D>();
            return sharp;
        }

        // A blade with a StabSimulator just above the head, started, falling at 5 units a second.
        private static PhysicalBehaviour Stabber(bool sharp = true)
        {
            PhysicalBehaviour blade = Blade(new Vector2(0.1f, 1.35f), sharp);
            blade.gameObject.AddComponent<StabSimulator>();
            blade.rigidbody.velocity = new Vector2(0f, -5f);
            // One frame starts the StabSimulator before any hit.
            Frames.Run(1);
            return blade;
        }

        // The host reports the blade's tip hitting the victim; the contact normal points back up the blade.
        private static void Hit(PhysicalBehaviour blade, PhysicalBehaviour victim, Vector2 relativeVelocity)
        {
            Collider2D own = blade.GetComponent<Collider2D>();
            Collider2D other = victim.GetComponent<Collider2D>();
            // The contact sits at the tip with its normal pointing up the blade. The relative
            // velocity is what the stab checks for speed and direction.
            ContactPoint2D contact = new ContactPoint2D((Vector2)blade.transform.position + new Vector2(0f, -0.2f), Vector2.up, other, own, relativeVelocity);
            blade.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(other, own, relativeVelocity, contact));
        }

        /// <summary>
        /// Tells whether Physics2D skips collisions between the two bodies' colliders.
        /// </summary>
        private bool Ignored(PhysicalBehaviour a, PhysicalBehaviour b) => Physics2D.GetIgnoreCollision(a.GetComponent<Collider2D>(), b.GetComponent<Collider2D>());

        [Fact]
        public void ABladeLodgesOnceInTheSoftBodyItOverlaps()
        {
            SharpObjectBeh sharp = Sharp(Blade(new Vector2(0.1f, 1f)));
            sharp.BaseDamage = 10f;
            sharp.damageMultiplier = 2f;
            Heard heard = sharp.gameObject.AddComponent<Heard>();
            // Two frames show that the blade lodges only once: one joint, one connection, one
            // message.
            Frames.Run(2);

            FrictionJoint2D joint = Assert.Single(head.GetComponents<FrictionJoint2D>());
            Assert.Same(sharp.PhysicalBehaviour.rigidbody, joint.connectedBody);
            // maxForce comes out at 10, the value given as BaseDamage.
            Assert.Equal(10f, joint.maxForce);
            Assert.Same(joint, Assert.Single(sharp.softConnections).Value.joint);
            Assert.True(Ignored(sharp.PhysicalBehaviour, head));
            LimbBehaviour limb = head.GetComponent<LimbBehaviour>();
            // Lodging also wounds and damages the head, without cutting it off.
            Assert.Equal(1, limb.CirculationBehaviour.StabWoundCount);
            Assert.Equal(2, limb.CirculationBehaviour.GunshotWoundCount);
            Assert.Equal(60f, limb.Health);
            Assert.False(limb.IsDismembered);
            Assert.Same(head, Assert.IsType<Stabbing>(Assert.Single(heard.Messages)).Victim);
        }

        [Fact]
        public void LodgedVictimsAreSavedAndLodgedAgainByTheirIdentity()
        {
            SharpObjectBeh sharp = Sharp(Blade(new Vector2(0.1f, 1f)));
            Frames.Run(1);
            sharp.OnBeforeSerialise();
            // Victims are saved by their SerialisableIdentity, not by reference.
            Assert.Equal(new[] { head.GetComponent<SerialisableIdentity>().UniqueIdentity }, sharp.SerialisableVictims);

            SharpObjectBeh loaded = Sharp(Blade(new Vector2(5f, 5f)));
            loaded.SerialisableVictims = sharp.SerialisableVictims;
            // The loaded blade is far from the head, so the joint can only come from the saved
            // identity being found among the given objects.
            loaded.OnAfterDeserialise(new List<GameObject> { person.gameObject });
            Assert.Same(loaded.PhysicalBehaviour.rigidbody, loaded.softConnections[head].joint.connectedBody);
        }

        [Fact]
        public void ABodyThatNoLongerOverlapsIsLetGo()
        {
            SharpObjectBeh sharp = Sharp(Blade(new Vector2(0.1f, 1f)));
            Heard heard = sharp.gameObject.AddComponent<Heard>();
            Frames.Run(1);
            FrictionJoint2D joint = head.GetComponent<FrictionJoint2D>();

            // Moved far away, the blade no longer overlaps the head.
            sharp.transform.position = new Vector3(5f, 5f, 0f);
            Frames.Run(1);
            // A destroyed Unity object tests false, so this shows the joint is gone.
            Assert.False(joint);
            Assert.Empty(sharp.softConnections);
            Assert.False(Ignored(sharp.PhysicalBehaviour, head));
            PhysicalBehaviour.Penetration let = Assert.IsType<PhysicalBehaviour.Penetration>(heard.Messages.Last());
            Assert.Same(head, let.Victim);
            // The last message reports the penetration as no longer active.
            Assert.False(let.Active);
        }

        [Fact]
        public void AGripperIsNeverLodgedInto()
        {
            // A second human stands 0.2 to the right, so the blade overlaps both lower bodies.
            PersonBehaviour other = HostGame.SpawnHuman(new Vector2(0.2f, 0f));
            // Overlaps the lower bodies of both people.
            SharpObjectBeh sharp = Sharp(Blade(new Vector2(0.1f, 0f)));
            GripBehaviour hand = Limb(person, "LowerArm").GetComponent<GripBehaviour>();
            hand.Grip(sharp.PhysicalBehaviour);
            Frames.Run(1);
            Assert.Contains(Limb(other, "LowerBody").PhysicalBehaviour, sharp.softConnections.Keys);
            // While the first human grips the blade, every lodged body belongs to the other human.
            Assert.All(sharp.softConnections.Keys, p => Assert.Same(other.transform, p.transform.root));

            hand.DropObject();
            Frames.Run(1);
            // Once the blade is dropped, the first human's lower body is lodged into as well.
            Assert.Contains(Limb(person, "LowerBody").PhysicalBehaviour, sharp.softConnections.Keys);
        }

        [Fact]
        public void SliceOnlyDeadsCutsOffOnlyDeadLimbs()
        {
            (bool onlyDeads, float health, bool cut)[] cases = { (true, 100f, false), (true, 0f, true), (false, 100f, true) };
            // Each case holds onlyDeads, the head's health and whether the head should be cut off.
            // Cases after the first get a new human 5 units further right, with a blade over its
            // head.
            for (int i = 0; i < cases.Length; i++)
            {
                LimbBehaviour limb = Limb(i == 0 ? person : HostGame.SpawnHuman(new Vector2(5f * i, 0f)), "Head");
                limb.Health = cases[i].health;
                SharpObjectBeh sharp = Sharp(Blade(new Vector2(5f * i + 0.1f, 1f)));
                // A slice chance of 1 makes the cut depend only on SliceOnlyDeads and health.
                sharp.SliceChance = 1f;
                sharp.BaseDamage = 10f;
                sharp.SliceOnlyDeads = cases[i].onlyDeads;
                Frames.Run(1);
                // The blade lodges in every case; only the cut differs.
                Assert.Single(sharp.softConnections);
                Assert.Equal(cases[i].cut, limb.IsDismembered);
            }
        }

        [Fact]
        public void AFastHitAlongTheSharpAxisPinsTheVictimUntilDislodged()
        {
            PhysicalBehaviour blade = Stabber();
            // The collision response has stopped the blade; the stab gives it back its speed.
            blade.rigidbody.velocity = Vector2.zero;
            // A relative velocity of 5 straight up the blade counts as fast and along the sharp
            // axis.
            Hit(blade, head, new Vector2(0f, 5f));

            SliderJoint2D joint = blade.GetComponent<SliderJoint2D>();
            Assert.Same(head.rigidbody, joint.connectedBody);
            // The slider runs at -90 degrees, down the blade, and may go in as far as the axis end
            // at 0.2.
            Assert.Equal(-90f, joint.angle);
            Assert.Equal(0.2f, joint.limits.max);
            PhysicalBehaviour.Penetration penetration = Assert.Single(blade.penetrations);
            Assert.True(penetration.Active);
            Assert.Same(joint, penetration.Joint);
            Assert.Same(penetration, Assert.Single(head.victimPenetrations));
            Assert.Same(blade, Assert.Single(head.beingStabbedBy));
            Assert.Equal(1, head.stabWoundCount);
            Assert.Equal(1, head.GetComponent<CirculationBehaviour>().StabWoundCount);
            // The blade's velocity is back at its fall speed of 5 downward.
            Assert.Equal(new Vector2(0f, -5f), blade.rigidbody.velocity);
            Assert.True(Ignored(blade, head));
            // Collisions are ignored with the whole stabbed human, not just the head, until the
            // penetration ends.
            Assert.True(Ignored(blade, Limb(person, "Foot").PhysicalBehaviour));

            // Dislodging lifts the ignoring for every limb again.
            blade.GetComponent<StabSimulator>().Dislodged(penetration);
            Assert.False(Ignored(blade, head));
            Assert.False(Ignored(blade, Limb(person, "Foot").PhysicalBehaviour));
        }

        [Fact]
        public void ATooSlowOrSidewaysHitDoesNotStab()
        {
            PhysicalBehaviour blade = Stabber();
            // Speed 1 along the axis is too slow, and speed 5 across it is sideways; neither makes
            // a penetration or a joint.
            Hit(blade, head, new Vector2(0f, 1f));
            Hit(blade, head, new Vector2(5f, 0f));
            Assert.Empty(blade.penetrations);
            Assert.Empty(head.beingStabbedBy);
            Assert.False(blade.GetComponent<SliderJoint2D>());
        }

        [Fact]
        public void AnInactiveBladeStabsWithAFakeSharpEdge()
        {
            PhysicalBehaviour blade = Blade(new Vector2(0.1f, 1.35f), sharp: false);
            StabSimulator simulator = blade.gameObject.AddComponent<StabSimulator>();
            SharpObjectBeh sharp = Sharp(blade);
            Frames.Run(1);
            // The blade is not sharp and SharpObjectBeh is active, so the hit does not stab.
            Hit(blade, head, new Vector2(0f, 5f));
            Assert.Empty(blade.penetrations);

            // Deactivating SharpObjectBeh switches the simulator to a fake sharp edge, and the
            // same hit now stabs.
            sharp.Activated = false;
            Assert.True(simulator.UsingFakeSharp);
            Hit(blade, head, new Vector2(0f, 5f));
            Assert.Same(head, Assert.Single(blade.penetrations).Victim);
            // Reactivating turns the fake edge off again.
            sharp.Activated = true;
            Assert.False(simulator.UsingFakeSharp);
        }

        [Fact]
        public void OBJGripBehaviourKnowsWhoGripsItUntilEveryHandLetsGo()
        {
            PhysicalBehaviour crowbar = Blade(new Vector2(3f, 0f));
            OBJGripBehaviour grip = crowbar.gameObject.AddComponent<OBJGripBehaviour>();
            List<GripBehaviour> gripped = new List<GripBehaviour>(), dropped = new List<GripBehaviour>();
            // The callbacks record each grip and drop in order.
            grip.onGrip = g => gripped.Add(g);
            grip.onDrop = g => dropped.Add(g);
            GripBehaviour left = Limb(person, "LowerArm").GetComponent<GripBehaviour>();
            GripBehaviour right = Limb(person, "LowerArmFront").GetComponent<GripBehaviour>();

            left.Grip(crowbar);
            right.Grip(crowbar);
            Assert.Equal(new[] { left, right }, gripped);
            // Each hand adds its person, so one human gripping with two hands appears twice.
            Assert.Equal(new[] { person, person }, grip.gripPersons);
            left.DropObject();
            // The object stays gripped while one hand still holds on.
            Assert.True(grip.isGripped);
            right.DropObject();
            Assert.False(grip.isGripped);
            Assert.Equal(new[] { left, right }, dropped);
        }

        [Fact]
        public void RestoreUndoesADisintegrationAndEmptiesTheCollisionBuffer()
        {
            Collider2D collider = head.GetComponent<Collider2D>();
            SpriteRenderer outline = new GameObject("Outline").AddComponent<SpriteRenderer>();
            // Gives the body an outline so the restore can be seen to re-enable it.
            head.selectionOutlineObject = outline.gameObject;
            // The disintegrated state on the still active body: frozen, and nothing collides, shows or moves.
            FreezeBehaviour freeze = head.gameObject.AddComponent<FreezeBehaviour>();
            collider.enabled = false;
            head.spriteRenderer.enabled = false;
            outline.enabled = false;
            head.rigidbody.simulated = false;
            // Stores a collision in the body's buffer so the restore can be checked to empty it.
            head.SendMessage("OnCollisionEnter2D", new Collision2D(Limb(person, "UpperBody").GetComponent<Collider2D>(), collider, Vector2.one));

            PhysManipulation.RestoreCompFromDisenteg(head);
            // Destroy takes effect only at the end of the frame, so one frame runs before checking
            // that the FreezeBehaviour is gone.
            Frames.Run(1);
            Assert.False(freeze);
            Assert.True(collider.enabled);
            Assert.True(head.spriteRenderer.enabled);
            Assert.True(outline.enabled);
            Assert.True(head.rigidbody.simulated);
            // Reads the private collision buffer; every slot must be cleared.
            Assert.All(UtilityMethods.GetField<PhysicalBehaviour, Collision2D[]>(head, "onCollisionStayBuffer"), Assert.Null);
        }

        [Fact]
        public void RestoreTakesTheStabsOutOfTheBodyAndItsStabbersList()
        {
            PhysicalBehaviour blade = Stabber();
            Hit(blade, head, new Vector2(0f, 5f));
            // The hit leaves exactly one penetration in the head.
            PhysicalBehaviour.Penetration penetration = Assert.Single(head.victimPenetrations);

            // Restoring the body ends every stab in it: the lists on both sides empty, the wound
            // count drops to 0, and collisions between blade and head resume.
            PhysManipulation.RestoreCompFromDisenteg(head);
            Assert.Empty(head.beingStabbedBy);
            Assert.Empty(head.victimPenetrations);
            Assert.Empty(blade.penetrations);
            Assert.Equal(0, head.stabWoundCount);
            Assert.False(penetration.Active);
            Assert.False(Ignored(blade, head));
        }
    }
}
