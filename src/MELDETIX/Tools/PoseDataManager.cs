/*
 * Saves a ragdoll's poses to JSON and rebuilds them from it. Start adds an export button to the
 * first limb. The button captures the person's current pose through CreatePose, stamps it with
 * this component's name, force and upright settings, and passes it to SavePose. SavePose copies
 * the pose into the serialisable RagdollSerialize and writes it under the pose's name. LoadPose
 * reads one back from a given folder, and InitPose turns it into a RagdollPose added to a person's
 * Poses list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using static MELDETIX.Tools.PoseDataManager;

namespace MELDETIX.Tools
{
    public class PoseDataManager : MonoBehaviour
    {
        PersonBehaviour personBehaviour;

        public string PoseName;
        /// <summary>
        /// PoseName, force, forceUpright, shouldStandUpright and IsUnique are copied onto each
        /// exported pose. forceUpright defaults to 0, so an export writes an upright multiplier of
        /// 0 unless it is set.
        /// </summary>
        public float forceUpright;
        public float force =1;
        public bool IsUnique;
        public bool shouldStandUpright = true;
        public void Start()
        {
            // Without a PersonBehaviour the component removes itself, and no button is added.
            personBehaviour = this.GetComponent<PersonBehaviour>();
            if (personBehaviour == null)
            {
                Destroy(this);
                return;
            }
            // Takes Last() as the pose CreatePose just appended. The file name comes from
            // PoseName, and the person's object name is stored inside as NameCreature.
            personBehaviour.Limbs[0].PhysicalBehaviour.ContextMenuOptions.Buttons.Add(new ContextMenuButton("ExportposeData_MELDETIX", "Export pose datas", "", new UnityEngine.Events.UnityAction[] { delegate () { personBehaviour.CreatePose(); var pose=personBehaviour.Poses.Last(); pose.Name = PoseName; pose.ShouldStandUpright = shouldStandUpright;pose.ForceMultiplier = force; pose.UprightForceMultiplier = forceUpright;SavePose(pose, personBehaviour.gameObject.name, IsUnique); } })); //Adding a button inside of limb context menu.

        }


        /// <summary>
        /// Public field names are the JSON keys, so renaming one, misspellings included, stops
        /// earlier files from filling it.
        /// </summary>
        [System.Serializable]
        public struct RagdollSerialize
        {
            public string Name;

            public float AnimationSpeedMultiplier;
            public float DragInfluence;
            public bool ShouldStandUpright;
            public bool ShouldStumble;
            public float ForceMultiplier;
            public float Rigdity;
            public float UprightForceMultyiplier;
            public List<LimbAngle> Angles;
            public bool IsUnique;
            public string NameCreature;
            public RagdollSerialize(string namePose,
                List<RagdollPose.LimbPose> angles,
                float speedAnimation = 1f,
                float dragInfluence = 1f,
                float forceMultiplier = 1f,
                bool shouldStandUpright = true,
                bool shouldStumble = false,
                float rigdity = 5f,
                float uprightForceMultiploer = 1f,
                bool unique = false,
                string nameCreature = "Human")
            {
                Name = namePose;
                AnimationSpeedMultiplier = speedAnimation;
                DragInfluence = dragInfluence;
                ShouldStandUpright = shouldStandUpright;
                ShouldStumble = shouldStumble;
                ForceMultiplier = forceMultiplier;
                Rigdity = rigdity;
                UprightForceMultyiplier = uprightForceMultiploer;
                IsUnique = unique;
                NameCreature = nameCreature;
                // Only each limb's name and angle are kept. The start and end angles copy the
                // angle, and the other per-limb values start at zero.
                List<LimbAngle> newAngles = new List<LimbAngle>();
                foreach (var a in angles)
                {
                    newAngles.Add(new LimbAngle(a.Name, a.Angle));
                }
                Angles = newAngles;
            }

            public struct LimbAngle
            {
                public float Angle;
                public float EndAngle;
                public string Name;
                public float PoseRigidityModifier;
                public float StartAngle;
                public float RandomInfluence;
                public LimbAngle(string nameLimb, float angle)
                {
                    Angle = angle;
                    Name = nameLimb;
                    StartAngle = angle;
                    EndAngle = angle;
                    PoseRigidityModifier = 0f;
                    RandomInfluence = 0f;
                }
            }
        }

        public static (RagdollPose, int) InitPose(PersonBehaviour personBehaviour, RagdollSerialize ragdollDesirialize)
        {
            RagdollPose ragdollPose = new RagdollPose();
            List<RagdollPose.LimbPose> newAngles = new List<RagdollPose.LimbPose>();
            foreach (var angle in ragdollDesirialize.Angles)
            {
                // First() throws InvalidOperationException when the person has no limb of that
                // name, so a pose naming a missing limb stops here rather than skipping it.
                RagdollPose.LimbPose limbPose = new RagdollPose.LimbPose( personBehaviour.Limbs.Where(t => t.name == angle.Name).First(),angle.Angle);
                limbPose.PoseRigidityModifier = angle.PoseRigidityModifier;
                limbPose.Name = angle.Name;
                limbPose.RandomInfluence = angle.RandomInfluence;
                newAngles.Add(limbPose);
            }
            ragdollPose.Angles = newAngles;
            ragdollPose.AnimationSpeedMultiplier = ragdollDesirialize.AnimationSpeedMultiplier;
            ragdollPose.DragInfluence = ragdollDesirialize.DragInfluence;
            ragdollPose.ForceMultiplier = ragdollDesirialize.ForceMultiplier;
            ragdollPose.Name = ragdollDesirialize.Name;
            ragdollPose.Rigidity = ragdollDesirialize.Rigdity;
            ragdollPose.ShouldStandUpright = ragdollDesirialize.ShouldStandUpright;
            ragdollPose.ShouldStumble = ragdollDesirialize.ShouldStumble;
            ragdollPose.State = PoseState.JustAppliedPose;
            ragdollPose.UprightForceMultiplier = ragdollDesirialize.UprightForceMultyiplier;
            personBehaviour.Poses.Add(ragdollPose);
            ragdollPose.ConstructDictionary();
            return (ragdollPose, personBehaviour.Poses.IndexOf(ragdollPose));
        }

        public static RagdollSerialize LoadPose(string modpath, string name)
        {
            string poseFolder = Path.Combine(modpath, "MeldetixPoseData");

            // The folder is created on demand, but a missing file still makes File.ReadAllText
            // throw FileNotFoundException.
            if (!Directory.Exists(poseFolder))
            {
                Directory.CreateDirectory(poseFolder);
            }

            // IsUnique and NameCreature are read into the struct, but InitPose uses neither.
            return JsonConvert.DeserializeObject<RagdollSerialize>(File.ReadAllText(Path.Combine(poseFolder, LimbDataManager.ReplaceInvalidChars(name) + ".json")));
        }

        public static void SavePose(RagdollPose ragdollPose, string InstanceName, bool unique = true)
        {
            if (ragdollPose == null)
            {
                Debug.LogError("poseisnull");
                return;
            }

            // Same root as LimbDataManager's export, the parent of the folder holding Map's
            // assembly, here with MeldetixPoseData.
            string poseFolder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Map)).Location)).FullName, "MeldetixPoseData");

            if (!Directory.Exists(poseFolder))
            {
                Directory.CreateDirectory(poseFolder);
            }
            // Named by pose, not by person, so two persons saving a pose with the same name write
            // to one file, and the later save replaces the earlier.
            string posePath = Path.Combine(poseFolder, LimbDataManager.ReplaceInvalidChars(ragdollPose.Name) + ".json");
            var json = JsonConvert.SerializeObject(new RagdollSerialize(ragdollPose.Name,
                ragdollPose.Angles,
                ragdollPose.AnimationSpeedMultiplier,
                ragdollPose.DragInfluence,
                ragdollPose.ForceMultiplier,
                ragdollPose.ShouldStandUpright,
                ragdollPose.ShouldStumble,
                ragdollPose.Rigidity,
                ragdollPose.UprightForceMultiplier,
                unique,
                LimbDataManager.ReplaceInvalidChars(InstanceName)
                ));
            File.WriteAllText(posePath, json);
        }

    }
}
