/*
 * Value structs that snapshot a limb's setup as plain values, transform paths and indexes.
 * LimbBasicInfo, LimbCirculationInfo, LimbJointAndNodeInfo and LimbDamageAndVisualInfo only store
 * what their constructors receive, while LmbJointInfo, NodeBehInfo and SavedPsInfo read a
 * LimbBehaviour directly. Links to other limbs are kept as paths from the limb's root transform
 * through ComputePathSE, and poses as indexes into the person's lists, so readers must resolve
 * them against the same hierarchy and pose list.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static MELDETIX.LimbRegrowth.Utils.RegrowTools;
namespace MELDETIX.LimbRegrowth.Data
{
    public struct LimbBasicInfo
    {
        public LimbBasicInfo(string name, string transformPath, string parentTransformPath, int orderInPerson, Vector3 localScale, int indexInSerialiseInstructions)
        {
            Name = name;
            TransformPath = transformPath;
            ParentTransformPath = parentTransformPath;
            OrderInPerson = orderInPerson;
            LocalScale = localScale;
            IndexInSerialiseInstructions = indexInSerialiseInstructions;
        }

        public string Name;
        public string TransformPath;
        public string ParentTransformPath;
        public int OrderInPerson;
        public Vector3 LocalScale;
        public int IndexInSerialiseInstructions;
    }
    public struct LimbCirculationInfo
    {
        public LimbCirculationInfo(string[] connectedLimbsPath, string[] pushToLimbsPath, string sourcePath, int indexInSource, string nearestLimbToBrainPath, int distanceBrain)
        {
            ConnectedLimbsPath = connectedLimbsPath;
            PushToLimbsPath = pushToLimbsPath;
            SourcePath = sourcePath;
            IndexInSource = indexInSource;
            NearestLimbToBrainPath = nearestLimbToBrainPath;
            DistanceBrain = distanceBrain;
        }

        /// <summary>
        /// These paths are read back by RegConnectionManager and RegrowthIterate to find a limb's
        /// neighbours.
        /// </summary>
        public string[] ConnectedLimbsPath;
        public string[] PushToLimbsPath;
        public string SourcePath;
        public int IndexInSource;

        public string NearestLimbToBrainPath;
        public int DistanceBrain;
    }
    public struct LimbJointAndNodeInfo
    {
        public LimbJointAndNodeInfo(Vector2 originalJointLimits, LmbJointInfo hingeJointInfo, NodeBehInfo nodeInfo, SavedPsInfo[] posesInformation, string[] adjacentLimbs)
        {
            OriginalJointLimits = originalJointLimits;
            HingeJointInfo = hingeJointInfo;
            NodeInfo = nodeInfo;
            PosesInformation = posesInformation;
            AdjacentLimbs = adjacentLimbs;
        }

        public Vector2 OriginalJointLimits;
        public LmbJointInfo HingeJointInfo;
        public NodeBehInfo NodeInfo;
        public SavedPsInfo[] PosesInformation;
        public string[] AdjacentLimbs;
    }
    public struct LimbDamageAndVisualInfo
    {
        public LimbDamageAndVisualInfo(float breakingThreshold, string shatteredConnectedTo, string shatteredParent, string[] goreStringsPaths, string sortingLayerName, int sortingOrder, bool isZombie, float motorStrength)
        {
            BreakingThreshold = breakingThreshold;
            ShatteredConnectedTo = shatteredConnectedTo;
            ShatteredParent = shatteredParent;
            GoreStringsPaths = goreStringsPaths;
            SortingLayerName = sortingLayerName;
            SortingOrder = sortingOrder;
            IsZombie = isZombie;
            MotorStrength = motorStrength;
        }

        public float BreakingThreshold;
        public string ShatteredConnectedTo;
        public string ShatteredParent;
        public string[] GoreStringsPaths;
        public string SortingLayerName;
        public int SortingOrder;
        public bool IsZombie;
        public float MotorStrength;
    }
    public struct LmbJointInfo
    {
        public LmbJointInfo(LimbBehaviour limbBehaviour)
        {
            // A limb without a joint gets Inited false, empty path strings and zeroed limits and
            // forces, so Inited must be checked before the joint fields mean anything.
            if (limbBehaviour.Joint != null)
            {
                Inited = true;
                JointAngleLimits = limbBehaviour.Joint.limits;
                ConnectedAnchor = limbBehaviour.Joint.connectedAnchor;
                Anchor = limbBehaviour.Joint.anchor;
                // Both body paths are relative to the limb's root transform; the connected body's
                // world rotation at capture time is saved alongside.
                ConnectedBodyPath = limbBehaviour.transform.root.ComputePathSE(limbBehaviour.Joint.connectedBody.transform);
                ConnectedBodyRotation = limbBehaviour.Joint.connectedBody.transform.rotation;
                AttachedBodyPath = limbBehaviour.transform.root.ComputePathSE(limbBehaviour.Joint.attachedRigidbody.transform);
                UseLimits = limbBehaviour.Joint.useLimits;
                BreakForce = limbBehaviour.Joint.breakForce;
                BreakTorque = limbBehaviour.Joint.breakTorque;
                wasInitiallyAuto = limbBehaviour.Joint.autoConfigureConnectedAnchor;
            }
            else
            {
                Inited = false;
                JointAngleLimits = new JointAngleLimits2D();
                ConnectedAnchor = Vector2.zero;
                Anchor = Vector2.zero;
                ConnectedBodyPath = string.Empty;
                ConnectedBodyRotation = new Quaternion();
                AttachedBodyPath = string.Empty;
                UseLimits = false;
                wasInitiallyAuto = true;
                BreakForce = 0;
                BreakTorque = 0;
            }
            // This is the reverse of ConnectedBodyPath: if limb B's joint has connectedBody A,
            // then A's snapshot lists B's path here.
            var hingedLimbs = limbBehaviour.ConnectedLimbs.Where(cl => cl.Joint != null && cl.Joint.connectedBody.transform == limbBehaviour.transform).ToArray();
            // The array is sized to the matches, so a limb with no hinged neighbours gets an empty
            // array rather than null.
            AttachedHingePaths = new string[hingedLimbs.Length];
            for (int i = 0; i < hingedLimbs.Length; i++)
                AttachedHingePaths[i] = limbBehaviour.transform.root.ComputePathSE(hingedLimbs[i].transform);
        }
        public bool wasInitiallyAuto;
        public bool Inited;
        public JointAngleLimits2D JointAngleLimits;
        public Vector2 ConnectedAnchor;
        public Vector2 Anchor;
        public string ConnectedBodyPath;
        public Quaternion ConnectedBodyRotation;
        public string AttachedBodyPath;
        public bool UseLimits;
        public float BreakForce;
        public float BreakTorque;
        public string[] AttachedHingePaths;
    }
    public struct NodeBehInfo
    {
        public NodeBehInfo(LimbBehaviour limbBehaviour)
        {
            // Neighbours are kept as root-relative paths, with a reverse index for each, instead
            // of node references.
            var Connections = limbBehaviour.NodeBehaviour.Connections;
            ConnectionsTransformPaths = new string[Connections.Length];
            IndexInConnections = new Dictionary<string, int>();
            for (int i = 0; i < Connections.Length; i++)
            {
                ConnectionsTransformPaths[i] = Connections[i].transform.root.ComputePathSE(Connections[i].transform);
            }
            foreach (var Connection in Connections)
            {
                string Path = Connection.transform.root.ComputePathSE(Connection.transform);
                // The position of this node in each neighbour's Connections list is saved under
                // that neighbour's path; IndexOf gives -1 for a one-sided link, and a repeated
                // path keeps the last index.
                IndexInConnections[Path] = Connection.Connections.ToList().IndexOf(limbBehaviour.NodeBehaviour);
            }
            IsRoot = limbBehaviour.NodeBehaviour.IsRoot;
            Value = limbBehaviour.NodeBehaviour.Value;
        }
        public string[] ConnectionsTransformPaths;
        public bool IsRoot;
        public int Value;
        public Dictionary<string, int> IndexInConnections;
    }
    public struct SavedPsInfo
    {
        public SavedPsInfo(RagdollPose ragdollPose, LimbBehaviour limbBehaviour)
        {
            // IndexOf gives -1 when the pose is not in the person's Poses list.
            PoseIndexInPerson = limbBehaviour.Person.Poses.IndexOf(ragdollPose);
            var angles = ragdollPose.Angles;
            // LimbIndexInPose is the position of the first angle entry for this limb, or -1 when
            // the pose has none; if the limb's entry is third, it stores 2.
            if (angles.Any(a => a.Limb == limbBehaviour))
            {
                var limb = angles.First(a => a.Limb == limbBehaviour);
                LimbIndexInPose = angles.IndexOf(limb);
            }
            else
            {
                LimbIndexInPose = -1;
            }
        }
        public int PoseIndexInPerson;
        public int LimbIndexInPose;
    }
}
