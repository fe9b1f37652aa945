/*
 * Checks the decoration components against a human spawned in the shared static world. Each test
 * builds decoration objects under the head, then acts on the limb by sending it "Shot" or "Decal"
 * messages or by changing its health, acid, burn or life. It then advances the world with
 * Frames.Run and asserts what the decoration objects show afterwards. The constructor spawns the
 * person and finds its head, and Decor puts a Rigidbody2D, a SpriteRenderer and a
 * PhysicalBehaviour on every decoration. Reactions are checked through the lines collected in
 * ModAPI.Notifications.
 */
using System.Linq;
using UnityEngine;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class DecorationTests : World
    {
        private readonly PersonBehaviour person;
        private readonly LimbBehaviour head;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with its
        /// own freshly spawned human and head.
        /// </summary>
        public DecorationTests()
        {
            person = HostGame.SpawnHuman(Vector2.zero);
            head = Limb(person, "Head");
        }

        /// <summary>
        /// SetParent keeps the world position, so the new object stays at the world origin and only
        /// its local values change to match the head.
        /// </summary>
        private GameObject Decor(string name)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(head.transform);
            obj.AddComponent<Rigidbody2D>();
            obj.AddComponent<SpriteRenderer>();
            obj.AddComponent<PhysicalBehaviour>();
            return obj;
        }

        /// <summary>
        /// Every call sends the same shot, pointing in -x and hitting at the head's current
        /// position, so repeated calls differ only in when they arrive.
        /// </summary>
        private void ShootHead() => head.SendMessage("Shot", new Shot(new Vector2(-1f, 0f), head.transform.position, 5f, false, null));

        /// <summary>
        /// Decals from all controllers on the object are joined into one array, so the counts below
        /// cover every controller, not just the first.
        /// </summary>
        private static DecalInstruction[] Decals(GameObject obj) => obj.GetComponents<DecalControllerBehaviour>().SelectMany(c => c.Decals).ToArray();

        [Fact]
        public void DynamicDecorationFollowsTheLimbAndTakesShotsInAltMode()
        {
            var hat = Decor("Hat");
            var decoration = head.gameObject.AddComponent<DynamicDecoration>();
            decoration.Init(head, hat);
            head.gameObject.AddComponent<LinkedDynamicDecor>().Linked = decoration;
            // This shot is sent while the decoration is in its first mode and before any frame has
            // run; the hat must get no decals from it.
            ShootHead();
            Assert.Empty(Decals(hat));
            Frames.Run(1);
            Assert.True(hat.activeSelf);
            // With Health at 0 the hat is expected to be hidden after one frame.
            head.Health = 0f;
            Frames.Run(1);
            Assert.False(hat.activeSelf);

            // After Init with true and one frame, the hat shows although Health is still 0, so in
            // this mode visibility no longer follows Health, and shots now reach the hat.
            decoration.Init(head, hat, true);
            Frames.Run(1);
            Assert.True(hat.activeSelf);
            ShootHead();
            ShootHead();
            // The second shot of a type goes to the controller that the first one added.
            Assert.Single(hat.GetComponents<DecalControllerBehaviour>());
            Assert.Equal(2, Decals(hat).Length);
            DecalInstruction decal = Decals(hat)[1];
            // The second decal must be the head's blood decal, tinted by the circulation's
            // computed colour of the original blood type.
            Assert.Equal((head.BloodDecal, head.CirculationBehaviour.GetComputedColor(head.GetOriginalBloodType().Color)), (decal.type, decal.colourMultiplier));
            // Destroying the decorated object is expected to remove the DynamicDecoration
            // component too within two frames; the Unity-style bool test is false for a destroyed
            // object.
            Object.Destroy(hat);
            Frames.Run(2);
            Assert.False(decoration);
        }

        [Fact]
        public void AltModeHidesItAtTheAcidOrBurnHold()
        {
            var hat = Decor("Hat");
            var decoration = head.gameObject.AddComponent<DynamicDecoration>();
            decoration.Init(head, hat, true);
            // Rows are (acid, burn, shown). Acid 0.39 with burn 0.49 still shows, while acid 0.4
            // alone or burn 0.5 alone hides, so the holds are 0.4 and 0.5, each reached at
            // equality. Setting both back to 0 shows the hat again.
            foreach (var (acid, burn, shown) in new[] { (0.39f, 0.49f, true), (0.4f, 0f, false), (0f, 0.5f, false), (0f, 0f, true) })
            {
                head.SkinMaterialHandler.AcidProgress = acid;
                head.PhysicalBehaviour.BurnProgress = burn;
                Frames.Run(1);
                Assert.Equal(shown, hat.activeSelf);
            }
        }

        [Fact]
        public void PhysDecorationFallsAsDebrisAfterTheLimbDies()
        {
            var helmet = Decor("Helmet");
            helmet.AddComponent<UtilityMethods.DamagableLinked>();
            var decoration = head.gameObject.AddComponent<PhysDecoration>();
            decoration.Init(head, helmet, 0.1f);
            var body = helmet.GetComponent<Rigidbody2D>();
            // Right after Init the helmet must not be simulated, must have no gravity, must be on
            // layer 12 and must show blood decals.
            Assert.Equal((false, 0f, 12, true), (body.simulated, body.gravityScale, helmet.layer, helmet.GetComponent<PhysicalBehaviour>().DisplayBloodDecals));
            var linked = head.gameObject.AddComponent<LinkedPhysDecor>();
            linked.linked = decoration;
            var dirt = new DecalInstruction(new DecalDescriptor { Name = "Dirt" }, Vector2.zero, Color.white, 1f);
            // Two identical Decal messages to the head must end on the helmet as two decals in one
            // controller, both of the dirt type.
            head.SendMessage("Decal", dirt);
            head.SendMessage("Decal", dirt);
            Assert.Single(helmet.GetComponents<DecalControllerBehaviour>());
            Assert.All(Decals(helmet), d => Assert.Equal(dirt.type, d.type));
            Assert.Equal(2, Decals(helmet).Length);

            Frames.Run(5);
            // The head moves at 3 in x when the person dies, so the later check that the helmet's
            // x speed exceeds 3 means it left faster than the head was moving.
            head.PhysicalBehaviour.rigidbody.velocity = new Vector2(3f, 0f);
            person.Kill();
            Frames.Run(10);
            // Ten frames after death the helmet is expected to be a free body: simulated, with
            // gravity 1 and no parent, with DamagableLinked swapped for DebrisComponent and the
            // PhysDecoration gone.
            Assert.Equal((true, 1f, null), (body.simulated, body.gravityScale, helmet.transform.parent));
            Assert.True(!helmet.GetComponent<UtilityMethods.DamagableLinked>() && helmet.GetComponent<DebrisComponent>() && !decoration);
            Assert.True(body.velocity.x > 3f);
            // With its PhysDecoration gone, the next Decal message is expected to remove the
            // LinkedPhysDecor within one frame.
            head.SendMessage("Decal", dirt);
            Frames.Run(1);
            Assert.False(linked);
        }

        [Fact]
        public void RopeDecorSpreadsShotsOverClothPieces()
        {
            var rope = head.gameObject.AddComponent<UtilityMethods.RopeDecorManager>();
            // Two cloth pieces are each built by Decor and handed to the rope manager through
            // their Rigidbody2D.
            rope.clothPieces = new[] { Decor("Cloth 1"), Decor("Cloth 2") }.Select(c => c.GetComponent<Rigidbody2D>()).ToArray();
            head.gameObject.AddComponent<LinkedRopeDecor>().linked = rope;
            for (int i = 0; i < 6; i++)
                ShootHead();
            // Each shot lands on one to three pieces, each piece keeping one controller a type.
            Assert.All(rope.clothPieces, p => Assert.InRange(p.GetComponents<DecalControllerBehaviour>().Length, 0, 1));
            Assert.InRange(rope.clothPieces.Sum(p => Decals(p.gameObject).Length), 6, 18);
        }

        /// <summary>
        /// Adds a reaction to the named target on a new ReactionToSomething component; the chained
        /// assignment returns the new ReactionData so a caller can set OnEnd.
        /// </summary>
        private static ReactionData Speaker(LimbBehaviour limb, string target, params string[] lines)
        {
            return limb.gameObject.AddComponent<ReactionToSomething>().ReactionsDic[target] = new ReactionData { Lines = lines.ToList(), delay = 0.5f };
        }

        [Fact]
        public void ReactionsAreSaidOnceOneSpeakerAtATimeAndNeverByTheDead()
        {
            var crate = new GameObject("Crate");
            // The crate has a collider and sits 2 to the right of the spawned person.
            crate.transform.position = new Vector3(2f, 0f, 0f);
            crate.AddComponent<BoxCollider2D>();
            GameObject ended = null;
            Speaker(head, "Crate", "What is that?", "A crate.").OnEnd = o => ended = o;
            Speaker(Limb(person, "UpperBody"), "Crate", "Nice crate.");
            // A second human 3 to the right also has a reaction to the crate but is killed first,
            // so "Boo." must never appear.
            PersonBehaviour dead = HostGame.SpawnHuman(new Vector2(3f, 0f));
            Speaker(Limb(dead, "Head"), "Crate", "Boo.");
            dead.Kill();
            Frames.Run(55);
            // After 55 frames only the head's first line has been said.
            Assert.Single(ModAPI.Notifications);
            Frames.Run(300);
            // In the end both head lines come before the upper body's line, each said once, and
            // OnEnd has received the crate object.
            Assert.Equal(new[] { "What is that?", "A crate.", "Nice crate." }, ModAPI.Notifications);
            Assert.Same(crate, ended);
        }
    }
}
