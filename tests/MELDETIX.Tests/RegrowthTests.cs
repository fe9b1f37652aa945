/*
 * Spawns a human, damages limbs in several ways and checks that regrowth brings each one back
 * joined as it started. Recorded takes a snapshot of a limb's neighbours and joint before the
 * damage, then compares the regrown limb against it. Callsigners are added through AddCallsigner,
 * which waits for their limb data. RegrowFromStrategy, RegrowthAll and passive regrowth then
 * restore limbs from that data. PersonRecorder supplies data that a later callsigner or
 * RegrowLimbWithoutCallsigner can use.
 */
using System.Collections.Generic;
using System.Linq;
using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Core;
using MELDETIX.LimbRegrowth.Data;
using UnityEngine;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class RegrowthTests : World
    {
        private readonly PersonBehaviour person;

        public RegrowthTests()
        {
            person = HostGame.SpawnHuman(Vector2.zero);
        }

        /// <summary>
        /// What a limb is joined to at the start: its neighbours, and its joint's body and anchors.
        /// </summary>
        private sealed class Recorded
        {
            public readonly string[] Neighbours;
            public readonly string JointBody;
            public readonly Vector2 Anchor, ConnectedAnchor;

            public Recorded(LimbBehaviour limb)
            {
                // Neighbour names are sorted so the comparison ignores the order of
                // ConnectedLimbs.
                Neighbours = limb.ConnectedLimbs.Select(l => l.name).OrderBy(n => n).ToArray();
                JointBody = limb.Joint.connectedBody.name;
                Anchor = limb.Joint.anchor;
                ConnectedAnchor = limb.Joint.connectedAnchor;
            }

            public void AssertRegrown(LimbBehaviour limb, bool linked = true, bool healed = true)
            {
                Assert.True(limb.gameObject.activeSelf, limb.name + " is not active");
                // Links are checked both ways: each neighbour must list the limb back, and each
                // node connection must reach the limb's node.
                if (linked)
                {
                    Assert.Equal(Neighbours, limb.ConnectedLimbs.Select(l => l.name).OrderBy(n => n));
                    Assert.All(limb.ConnectedLimbs, n => Assert.Contains(limb, n.ConnectedLimbs));
                    Assert.All(limb.NodeBehaviour.Connections, n => Assert.True(n.IsConnectedTo(limb.NodeBehaviour)));
                }
                Assert.True(limb.Joint, limb.name + " has no joint");
                Assert.Equal(JointBody, limb.Joint.connectedBody.name);
                Assert.Equal(Anchor, limb.Joint.anchor);
                Assert.Equal(ConnectedAnchor, limb.Joint.connectedAnchor);
                // Healed means back at InitialHealth, not merely above zero.
                if (healed)
                    Assert.Equal(limb.InitialHealth, limb.Health);
            }
        }

        /// <summary>
        /// Keeps the user arguments that each regrown limb was reported with.
        /// </summary>
        private sealed class ArgumentsRecorder : BasicActivatorCallsigner
        {
            public readonly List<List<object>> Arguments = new List<List<object>>();

            /// <summary>
            /// Records null for a regrowth reported with no argument list.
            /// </summary>
            public override void OnRegrowthLimb(LimbBehaviour limbBehaviour, List<object> arg = null) => Arguments.Add(arg);
        }

        private T AddCallsigner<T>() where T : AbstractCallsigner
        {
            var callsigner = person.gameObject.AddComponent<T>();
            // The ten frames let the callsigner get its limb data; the assert fails the test early
            // if it has none.
            Frames.Run(10);
            Assert.NotNull(callsigner.LimbSerGetter);
            return callsigner;
        }

        [Fact]
        public void PassiveCallsignerRegrowsCrushedDisintegratedAndCutOffLimbsWithTheFade()
        {
            var callsigner = AddCallsigner<PassiveCallsigner>();
            string[] names = { "UpperArm", "LowerArm", "UpperLeg", "LowerLeg", "Foot", "LowerArmFront" };
            var recorded = names.ToDictionary(n => n, n => new Recorded(Limb(person, n)));
            // Lowered health should be restored along with the limb.
            Limb(person, "UpperLeg").Health = 20f;
            Material material = Limb(person, "UpperLeg").SkinMaterialHandler.renderer.material;
            // Kept to check that the bone texture is swapped during regrowth and put back
            // afterwards.
            Texture bone = material.GetTexture("_BoneTex");

            // Three kinds of loss: crushed, disintegrated and sliced off. The other names in the
            // list are limbs below these.
            Limb(person, "UpperArm").Crush();
            Limb(person, "UpperLeg").PhysicalBehaviour.Disintegrate();
            Limb(person, "LowerArmFront").SendMessage("Slice");
            person.PainLevel = 0.8f;
            // Ten frames in, regrowth has begun and the material shows a different bone texture.
            Frames.Run(10);
            Assert.True(callsigner._inRegrowth.Count > 0);
            Assert.NotSame(bone, material.GetTexture("_BoneTex"));

            // Runs one frame at a time until no limb is inactive and none is left in regrowth. The
            // cap of 3000 frames makes a stall fail the asserts instead of hanging.
            for (int i = 0; i < 3000 && (person.Limbs.Any(l => !l.gameObject.activeSelf) || callsigner._inRegrowth.Count > 0); i++)
                Frames.Run(1);

            foreach (string name in names)
                recorded[name].AssertRegrown(Limb(person, name));
            Assert.Same(bone, material.GetTexture("_BoneTex"));
            // The fade must have wound back nearly to zero, and pain must be cleared.
            Assert.True(material.GetFloat("_AcidProgress") < 0.05f);
            Assert.Equal(0f, person.PainLevel);
        }

        [Fact]
        public void RegrowFromStrategyGrowsOneLimbAndRegrowthAllTheRestOneAFrame()
        {
            var callsigner = AddCallsigner<ArgumentsRecorder>();
            var arm = new Recorded(Limb(person, "UpperArm"));
            var foot = new Recorded(Limb(person, "Foot"));
            // Crushing the upper arm and the upper leg leaves five limbs inactive, because the
            // limbs below each one go with it.
            Limb(person, "UpperArm").Crush();
            Limb(person, "UpperLeg").Crush();

            // One call regrows a single limb, here the upper leg, which leaves four inactive.
            RegrowCoreManager.RegrowFromStrategy(callsigner);
            Assert.Equal(4, person.Limbs.Count(l => !l.gameObject.activeSelf));
            Assert.True(Limb(person, "UpperLeg").gameObject.activeSelf);

            // RegrowthAll regrows the rest one per frame: three remain after one frame, and none
            // three frames later.
            RegrowCoreManager.RegrowthAll(callsigner);
            Frames.Run(1);
            Assert.Equal(3, person.Limbs.Count(l => !l.gameObject.activeSelf));
            Frames.Run(3);
            // This callsigner restores no health: the crushed arm comes back as it was left.
            arm.AssertRegrown(Limb(person, "UpperArm"), healed: false);
            foot.AssertRegrown(Limb(person, "Foot"));
            // The first report, from RegrowFromStrategy, has no arguments. Each of the four limbs
            // regrown by RegrowthAll is reported with RegrowAll.
            Assert.Null(callsigner.Arguments[0]);
            Assert.Equal(4, callsigner.Arguments.Count(a => a != null && a.SequenceEqual(new object[] { "RegrowAll" })));
        }

        [Fact]
        public void PassiveRegrowthGoesOnWhenTheRendererOfAFadingLimbIsDestroyed()
        {
            var callsigner = AddCallsigner<PassiveCallsigner>();
            Limb(person, "UpperArm").Crush();
            Limb(person, "UpperLeg").Crush();
            // Waits up to 100 frames for a limb to enter regrowth, then destroys that limb's
            // renderer mid-fade.
            for (int i = 0; i < 100 && callsigner._inRegrowth.Count == 0; i++)
                Frames.Run(1);
            Object.Destroy(callsigner._inRegrowth[0].SkinMaterialHandler.renderer);

            for (int i = 0; i < 3000 && person.Limbs.Any(l => !l.gameObject.activeSelf); i++)
                Frames.Run(1);
            Assert.All(person.Limbs, l => Assert.True(l.gameObject.activeSelf, l.name));
        }

        [Fact]
        public void RegrowLimbWithoutCallsignerRejoinsACutOffLimbFromTheCache()
        {
            // There is no callsigner here, so the regrowth reads the PersonRecorder's cache.
            person.gameObject.AddComponent<PersonRecorder>();
            Frames.Run(1);
            LimbBehaviour hand = Limb(person, "LowerArm");
            var recorded = new Recorded(hand);
            hand.SendMessage("Slice");
            hand.Health = 10f;
            Frames.Run(1);
            // One frame after the slice, the joint is gone.
            Assert.False(hand.Joint);

            RegrowCoreManager.RegrowLimbWithoutCallsigner(person, hand);

            // Neighbour links are left out of the check, but the joint, anchors and health must be
            // back.
            recorded.AssertRegrown(hand, linked: false);
        }

        [Fact]
        public void PersonRecorderCachesAfterSlicingAndALaterCallsignerTakesTheCache()
        {
            // PersonRecorder caches only later: not after one frame, but after ten more.
            person.gameObject.AddComponent<UtilityMethods.BeingSliced>();
            person.gameObject.AddComponent<PersonRecorder>();
            Frames.Run(1);
            Assert.Contains(person, PersonRecorder.RecordedPersons);
            Assert.Same(person, PersonRecorder.PersonsRoots[person.transform]);
            Assert.False(CacheLimbInfo.IsPersonCached(person));
            Frames.Run(10);
            Assert.True(CacheLimbInfo.IsPersonCached(person));

            var callsigner = AddCallsigner<BasicActivatorCallsigner>();
            // The callsigner takes the cached object itself as its limb data.
            Assert.Same(CacheLimbInfo.GetLimbInformation(person), callsigner.LimbSerGetter);
        }

        [Fact]
        public void NothingRegrowsForTheDeadWhileDontRegrowIfDead()
        {
            var callsigner = AddCallsigner<BasicActivatorCallsigner>();
            LimbBehaviour arm = Limb(person, "UpperArmFront");
            arm.Crush();
            // DontRegrowIfDead holds by default, so the first call leaves the crushed arm
            // inactive.
            person.Kill();

            RegrowCoreManager.RegrowFromStrategy(callsigner);
            Assert.False(arm.gameObject.activeSelf);

            callsigner.DontRegrowIfDead = false;
            RegrowCoreManager.RegrowFromStrategy(callsigner);
            Assert.True(arm.gameObject.activeSelf);
        }

        [Fact]
        public void BodyCutInTwoGrowsFromTheBiggerPartOnceTheRootMayBeMissing()
        {
            var callsigner = AddCallsigner<BasicActivatorCallsigner>();
            var middle = new Recorded(Limb(person, "LowerBody"));
            var head = new Recorded(Limb(person, "Head"));
            // Slicing the middle body splits the human into two parts.
            Limb(person, "MiddleBody").SendMessage("Slice");

            // The smaller, upper part holds the root: its limbs are destroyed, and nothing grows
            // while the root is missing.
            RegrowCoreManager.RegrowFromStrategy(callsigner);
            Assert.All(new[] { "Head", "UpperBody", "MiddleBody", "UpperArm" }, n => Assert.False(Limb(person, n).gameObject.activeSelf));
            Assert.True(Limb(person, "Head").PhysicalBehaviour.isDisintegrated);
            // The lower part was not touched, so the foot stays active.
            Assert.True(Limb(person, "Foot").gameObject.activeSelf);

            // Once growth without the root is allowed, the call regrows just the middle body.
            callsigner.CreateWithoutRoot = true;
            RegrowCoreManager.RegrowFromStrategy(callsigner);
            Assert.True(Limb(person, "MiddleBody").gameObject.activeSelf);
            Assert.False(Limb(person, "UpperBody").gameObject.activeSelf);

            // The remaining limbs follow through RegrowthAll and rejoin as first recorded.
            RegrowCoreManager.RegrowthAll(callsigner);
            Frames.Run(10);
            middle.AssertRegrown(Limb(person, "LowerBody"));
            head.AssertRegrown(Limb(person, "Head"));
        }
    }
}
