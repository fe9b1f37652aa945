/*
 * Drive a spawned human through the mod's joint, limb-data and pose tools, then check what each
 * tool leaves on the joints, in the regrowth data and in the JSON files. JointController edits
 * land only after a few frames, so the tests check the joint both before and after that point. The
 * limb-data and pose tests write JSON under ModFolder, read it back with ReadJointFile or
 * LoadPose, and apply it to a second human. The constructor first empties both export folders so
 * that no test reads a file an earlier one left.
 */
using System;
using System.IO;
using System.Linq;
using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Core;
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Utils;
using MELDETIX.Tools;
using Newtonsoft.Json;
using UnityEngine;
using Utility;
using Xunit;

namespace MELDETIX.Tests
{
    public class JointAndDataToolsTests : World
    {
        // The exports' base folder, the parent of the folder of the assembly that defines Map (under bin/).
        private static readonly string ModFolder = Directory.GetParent(Path.GetDirectoryName(typeof(Map).Assembly.Location)).FullName;
        private readonly PersonBehaviour person;

        public JointAndDataToolsTests()
        {
            // Clears the JSON left by earlier tests from both export folders, skipping a folder
            // that does not exist yet. The tests below read Human.json and the pose files back,
            // and would otherwise see stale content.
            foreach (string folder in new[] { "MeldetixJointData", "MeldetixPoseData" }.Select(f => Path.Combine(ModFolder, f)).Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder, "*.json"))
                    File.Delete(file);
            person = HostGame.SpawnHuman(Vector2.zero);
        }

        /// <summary>
        /// Presses the first context-menu button whose label matches exactly. First throws if the
        /// limb has no such button, which fails the test.
        /// </summary>
        private static void Press(LimbBehaviour limb, string label) => limb.PhysicalBehaviour.ContextMenuOptions.Buttons.First(b => b.Label == label).Press();

        /// <summary>
        /// Reads MeldetixJointData/&lt;name&gt;.json under ModFolder back into the collection type
        /// the export writes.
        /// </summary>
        private static LimbDataManager.LimbDataCollection ReadJointFile(string name) =>
            JsonConvert.DeserializeObject<LimbDataManager.LimbDataCollection>(File.ReadAllText(Path.Combine(ModFolder, "MeldetixJointData", name + ".json")));

        [Fact]
        public void JointControllerSetsTheJointOnly0_05sAfterTheCall()
        {
            HingeJoint2D knee = Limb(person, "LowerLeg").Joint, neck = Limb(person, "Head").Joint, elbow = Limb(person, "LowerArm").Joint;
            Vector2 kneeAnchor = knee.connectedAnchor, neckAnchor = neck.anchor;
            var limits = new JointAngleLimits2D { min = -90f, max = 10f };

            JointController.RemakeConnectedAnchor(knee.gameObject, new Vector2(0.02f, -0.3f));
            JointController.RemakeGeneralAnchor(neck.gameObject, new Vector2(0f, -0.1f));
            JointController.RemakeLimits(elbow.gameObject, limits);
            // Two frames in, none of the three edits has reached its joint: both anchors still
            // hold their spawn values, and the elbow's lower limit is still -140 rather than the
            // requested -90.
            Frames.Run(2);
            Assert.Equal(kneeAnchor, knee.connectedAnchor);
            Assert.Equal(neckAnchor, neck.anchor);
            Assert.Equal(-140f, elbow.limits.min);

            // Three frames later all three edits are in place, so the delay ends after the second
            // frame and by the fifth.
            Frames.Run(3);
            Assert.Equal(new Vector2(0.02f, -0.3f), knee.connectedAnchor);
            Assert.Equal(new Vector2(0f, -0.1f), neck.anchor);
            Assert.Equal(limits, elbow.limits);
        }

        [Fact]
        public void TheDelayedEditReachesTheRegrowthDataOnlyOfARecordedPerson()
        {
            // Only the first human gets a PersonRecorder. Both humans get a callsigner so that
            // their regrowth data can be compared.
            person.gameObject.AddComponent<PersonRecorder>();
            var recorded = person.gameObject.AddComponent<BasicActivatorCallsigner>();
            PersonBehaviour stranger = HostGame.SpawnHuman(new Vector2(5f, 0f));
            var unrecorded = stranger.gameObject.AddComponent<BasicActivatorCallsigner>();
            // Gives both callsigners frames to get their limb data before any edit is made, since
            // LimbSerGetter is read below.
            Frames.Run(10);
            var limits = new JointAngleLimits2D { min = -90f, max = 10f };
            Vector2 anchor = new Vector2(0.01f, 0.2f), own = new Vector2(0f, 0.3f);
            // The same three delayed edits go to the lower arm of each human.
            foreach (PersonBehaviour p in new[] { person, stranger })
            {
                JointController.RemakeLimits(Limb(p, "LowerArm").gameObject, limits);
                JointController.RemakeConnectedAnchor(Limb(p, "LowerArm").gameObject, anchor);
                JointController.RemakeGeneralAnchor(Limb(p, "LowerArm").gameObject, own);
            }
            Frames.Run(5);

            // Reads the hinge data that the callsigner's limb data holds for that human's lower
            // arm.
            LmbJointInfo Saved(AbstractCallsigner c) => RegrowTools.ExtractlmbInfoFromHub(c.LimbSerGetter, Limb(c.Pers, "LowerArm")).JointAndNodeInfo.HingeJointInfo;
            Assert.Equal(limits, Saved(recorded).JointAngleLimits);
            Assert.Equal((anchor, own), (Saved(recorded).ConnectedAnchor, Saved(recorded).Anchor));
            // The unrecorded human's joint was edited too, yet its stored data keeps the old lower
            // limit and anchors.
            Assert.Equal(-140f, Saved(unrecorded).JointAngleLimits.min);
            Assert.NotEqual(anchor, Saved(unrecorded).ConnectedAnchor);
            Assert.NotEqual(own, Saved(unrecorded).Anchor);

            // Cut off, the arm grows back and rejoins with what the regrowth data holds.
            foreach (AbstractCallsigner c in new[] { recorded, unrecorded })
            {
                Limb(c.Pers, "LowerArm").Crush();
                RegrowCoreManager.RegrowFromStrategy(c);
            }
            // The recorded arm comes back with the edited limits and both anchors. The other arm
            // comes back with the values its data kept, even though its live joint had been edited
            // before the crush.
            Assert.Equal(limits, Limb(person, "LowerArm").Joint.limits);
            Assert.Equal((anchor, own), (Limb(person, "LowerArm").Joint.connectedAnchor, Limb(person, "LowerArm").Joint.anchor));
            Assert.Equal(-140f, Limb(stranger, "LowerArm").Joint.limits.min);
            Assert.Equal(Saved(unrecorded).Anchor, Limb(stranger, "LowerArm").Joint.anchor);
        }

        [Fact]
        public void LimbDataButtonsExportAndShowTheAnchorsAndTheFileMovesAnotherPersonsAnchors()
        {
            person.gameObject.AddComponent<LimbDataManager>();
            Frames.Run(1);
            // After one frame, adding LimbDataManager gives every limb exactly these two buttons,
            // in this order.
            Assert.All(person.Limbs, l => Assert.Equal(new[] { "Export lmb datas", "Show anchors" }, l.PhysicalBehaviour.ContextMenuOptions.Buttons.Select(b => b.Label)));
            HingeJoint2D knee = Limb(person, "LowerLeg").Joint;
            // Moves the knee's own anchor away from its spawn value, so the export has a
            // non-default value to carry.
            knee.anchor = new Vector2(0.01f, 0.3f);

            // The button on any limb exports the whole human; the foot is used here and the head
            // in the next test.
            Press(Limb(person, "Foot"), "Export lmb datas");
            var knees = ReadJointFile("Human").limbs.Single(l => l.limbName == "LowerLeg");
            // Each entry stores anchors as Vector3, so the joint's Vector2 is widened for the
            // comparison.
            Assert.Equal((Vector3)knee.anchor, knees.anchor);
            // Auto-configured on Start, the connected anchor follows the moved anchor.
            Assert.Equal((Vector3)knee.connectedAnchor, knees.connectedAnchor);
            // Unity's Vector2 == compares within a small tolerance, so floating-point error in the
            // auto-configured value does not fail this check, where Assert.Equal would.
            Assert.True(knee.connectedAnchor == new Vector2(0.01f, -0.2f));

            Press(Limb(person, "Head"), "Show anchors");
            Frames.Run(2);
            // 26 matches two circles for each of the 13 jointed limbs: the 12 that the next test
            // exports after slicing off the lower arm, plus that arm.
            Assert.Equal(2 * 13, ModAPI.Draw.Circles.Count);
            Assert.Equal(2, ModAPI.Draw.Circles.Count(c => c == (knee.transform.TransformPoint(knee.anchor), 0.1f)));

            PersonBehaviour other = HostGame.SpawnHuman(new Vector2(5f, 0f));
            HingeJoint2D otherKnee = Limb(other, "LowerLeg").Joint;
            // The import reports a missing file on standard output, so Console.Out is swapped for
            // a StringWriter. It is put back in finally even if the call throws, so later tests
            // keep the real console.
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                LimbDataManager.ImportAndApplyLimbData(ModFolder, other.transform, "Nobody");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Error: File Nobody not found", log.ToString());

            // A limb of the file that this person lacks is passed over; the rest still apply.
            Limb(other, "Head").name = "Skull";
            LimbDataManager.ImportAndApplyLimbData(ModFolder, other.transform, "Human");
            // Straight after the import, the other knee still has its spawn anchor. The file's
            // values land only after later frames, as with the delayed edits in the first test.
            Assert.Equal(new Vector2(0f, 0.25f), otherKnee.anchor);
            Frames.Run(5);
            Assert.Equal(new Vector2(0.01f, 0.3f), otherKnee.anchor);
            // The connected anchor ends at the exported value, converted back from Vector3.
            Assert.Equal((Vector2)knees.connectedAnchor, otherKnee.connectedAnchor);
        }

        [Fact]
        public void TheExportedLimbsAreThoseWithAJoint()
        {
            person.gameObject.AddComponent<LimbDataManager>();
            Frames.Run(1);
            // Slicing the lower arm removes its joint, so the export should leave that limb out.
            Limb(person, "LowerArm").SendMessage("Slice");

            Press(Limb(person, "Head"), "Export lmb datas");

            string[] names = ReadJointFile("Human").limbs.Select(l => l.limbName).ToArray();
            // The export keeps the order of person.Limbs and takes exactly the limbs whose Joint
            // exists; UpperBody has none.
            Assert.Equal(person.Limbs.Where(l => l.Joint).Select(l => l.name), names);
            Assert.Equal(12, names.Length);
            Assert.DoesNotContain("UpperBody", names);
            Assert.DoesNotContain("LowerArm", names);
        }

        [Fact]
        public void PoseButtonSavesTheCurrentPoseAndLoadPoseAndInitPoseAddItToAPerson()
        {
            var manager = person.gameObject.AddComponent<PoseDataManager>();
            // These settings should reach the exported pose and come back through LoadPose and
            // InitPose.
            manager.PoseName = "Wave";
            manager.force = 2f;
            manager.forceUpright = 0.5f;
            manager.shouldStandUpright = false;
            manager.IsUnique = true;
            Frames.Run(1);
            // Sets one limb to a known rotation so its saved angle can be checked on the second
            // human.
            Limb(person, "LowerArm").transform.rotation = Quaternion.Euler(0f, 0f, -60f);

            // Exporting also adds the pose to this human's own list. It lands at index 2, after
            // the two poses the spawned human already has.
            Press(person.Limbs[0], "Export pose datas");
            Assert.Equal(3, person.Poses.Count);
            Assert.Equal("Wave", person.Poses[2].Name);

            PersonBehaviour other = HostGame.SpawnHuman(new Vector2(5f, 0f));
            PoseDataManager.RagdollSerialize saved = PoseDataManager.LoadPose(ModFolder, "Wave");
            Assert.Equal("Human", saved.NameCreature);
            Assert.True(saved.IsUnique);
            // InitPose builds the pose on the other human and returns it together with its index
            // in other.Poses.
            var (pose, index) = PoseDataManager.InitPose(other, saved);

            Assert.Same(pose, other.Poses[index]);
            Assert.Equal(2, index);
            Assert.Equal("Wave", pose.Name);
            Assert.Equal(2f, pose.ForceMultiplier);
            Assert.Equal(0.5f, pose.UprightForceMultiplier);
            Assert.False(pose.ShouldStandUpright);
            Assert.Equal(PoseState.JustAppliedPose, pose.State);
            Assert.Equal(14, pose.Angles.Count);
            // The lower arm carries the -60 rotation set above, and the untouched front lower arm
            // reads 0. Both are compared to three decimal places.
            Assert.Equal(-60f, pose.AngleDictionary[Limb(other, "LowerArm")].Angle, 3);
            Assert.Equal(0f, pose.AngleDictionary[Limb(other, "LowerArmFront")].Angle, 3);
        }

        [Fact]
        public void APoseFilesMisspeltKeysReadBackIntoTheSameFields()
        {
            // Writes a pose file by hand with the keys Rigdity and UprightForceMultyiplier and a
            // single limb angle.
            string folder = Directory.CreateDirectory(Path.Combine(ModFolder, "MeldetixPoseData")).FullName;
            File.WriteAllText(Path.Combine(folder, "Kneel.json"), "{\"Name\":\"Kneel\",\"Rigdity\":7,\"UprightForceMultyiplier\":3,"
                + "\"Angles\":[{\"Name\":\"LowerLeg\",\"Angle\":100,\"PoseRigidityModifier\":0.5,\"RandomInfluence\":0.2}]}");

            var (pose, _) = PoseDataManager.InitPose(person, PoseDataManager.LoadPose(ModFolder, "Kneel"));

            // Those keys fill Rigidity and UprightForceMultiplier, and the single limb entry fills
            // the LowerLeg pose.
            Assert.Equal(7f, pose.Rigidity);
            Assert.Equal(3f, pose.UprightForceMultiplier);
            RagdollPose.LimbPose knee = pose.AngleDictionary[Limb(person, "LowerLeg")];
            Assert.Equal((100f, 0.5f, 0.2f), (knee.Angle, knee.PoseRigidityModifier, knee.RandomInfluence));

            // A saved pose writes them under the same keys.
            PoseDataManager.SavePose(pose, "Human");
            // SavePose overwrites Kneel.json, which keeps the pose's name. Json.NET writes whole
            // floats with a trailing .0, hence 7.0 and 3.0.
            string saved = File.ReadAllText(Path.Combine(folder, "Kneel.json"));
            Assert.Contains("\"Rigdity\":7.0", saved);
            Assert.Contains("\"UprightForceMultyiplier\":3.0", saved);
        }
    }
}
