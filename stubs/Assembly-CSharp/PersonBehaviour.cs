// Stand-in of the host game's people: PersonBehaviour, its limbs (LimbBehaviour) and its poses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PersonBehaviour : MonoBehaviour
{
    public LimbBehaviour[] Limbs = new LimbBehaviour[0];
    public List<RagdollPose> Poses = new List<RagdollPose>();
    public float Consciousness = 1f;
    public float ShockLevel;
    public float PainLevel;
    public float OxygenLevel = 1f;
    public float AdrenalineLevel = 1f;
    public bool Braindead;
    public bool BrainDamaged;
    public float BrainDamagedTime;
    public float SeizureTime;

    public bool IsAlive()
    {
        return !Braindead;
    }

    public void Kill()
    {
        Braindead = true;
        Consciousness = 0f;
    }

    // Appends a pose holding each limb's current angle: to the body it is jointed to, else its own.
    public void CreatePose()
    {
        RagdollPose pose = new RagdollPose { Name = "Pose " + Poses.Count };
        foreach (LimbBehaviour limb in Limbs)
        {
            float from = limb.Joint != null ? limb.Joint.connectedBody.transform.eulerAngles.z : 0f;
            pose.Angles.Add(new RagdollPose.LimbPose(limb, Mathf.DeltaAngle(from, limb.transform.eulerAngles.z)));
        }
        pose.ConstructDictionary();
        Poses.Add(pose);
    }
}

public enum PoseState
{
    Rest,
    JustAppliedPose
}

public class RagdollPose
{
    public string Name;
    public List<LimbPose> Angles = new List<LimbPose>();
    public Dictionary<LimbBehaviour, LimbPose> AngleDictionary = new Dictionary<LimbBehaviour, LimbPose>();
    public float AnimationSpeedMultiplier = 1f;
    public float DragInfluence = 1f;
    public float ForceMultiplier = 1f;
    public float Rigidity = 5f;
    public float UprightForceMultiplier = 1f;
    public bool ShouldStandUpright = true;
    public bool ShouldStumble;
    public PoseState State;

    public void ConstructDictionary()
    {
        AngleDictionary = Angles.ToDictionary(a => a.Limb);
    }

    public class LimbPose
    {
        public LimbBehaviour Limb;
        public string Name;
        public float Angle;
        public float PoseRigidityModifier;
        public float RandomInfluence;

        public LimbPose(LimbBehaviour limb, float angle)
        {
            Limb = limb;
            Name = limb.name;
            Angle = angle;
        }
    }
}

public class LimbBehaviour : MonoBehaviour
{
    public PersonBehaviour Person;
    public PhysicalBehaviour PhysicalBehaviour;
    public SkinMaterialHandler SkinMaterialHandler;
    public CirculationBehaviour CirculationBehaviour;
    public ConnectedNodeBehaviour NodeBehaviour;
    public HingeJoint2D Joint;
    public bool HasJoint;
    public bool IsDismembered;
    public List<LimbBehaviour> ConnectedLimbs = new List<LimbBehaviour>();
    public LimbBehaviour NearestLimbToBrain;
    public int DistanceToBrain;
    public Vector2 OriginalJointLimits;
    public float InitialHealth = 100f;
    public float Health = 100f;
    public float Numbness;
    public float BreakingThreshold = 10f;
    public float MotorStrength = 5f;
    public int BruiseCount;
    public bool BoneBroken;
    public bool LungsPunctured;
    public bool IsZombie;
    public DecalDescriptor BloodDecal = new DecalDescriptor { Name = "Blood" };

    private BloodType originalBloodType = new BloodType();
    private GameObject myStatus;

    public bool IsConsideredAlive => Health > 0f && Person.IsAlive();

    private void Awake()
    {
        // The limb's status display, shown when the host's ShowLimbStatus is on.
        myStatus = new GameObject("Status");
        myStatus.transform.SetParent(transform);
        myStatus.SetActive(Global.main.ShowLimbStatus);
    }

    public BloodType GetOriginalBloodType()
    {
        return originalBloodType;
    }

    public void HealBone()
    {
        BoneBroken = false;
    }

    public void Crush()
    {
        Health = 0f;
        BoneBroken = true;
        Detach();
        gameObject.SetActive(false);
    }

    // The host's "Slice" message: the limb is cut off and stays where it is, detached.
    public void Slice()
    {
        Detach();
    }

    // The host's "Shot" message: health drops; a person dies when its head or chest has none left.
    private void Shot(Shot shot)
    {
        Health = Mathf.Max(0f, Health - shot.damage);
        CirculationBehaviour.GunshotWoundCount++;
        CirculationBehaviour.IsBleeding = true;
        SkinMaterialHandler.AddDamagePoint(transform.InverseTransformPoint(shot.point), shot.damage);
        if (Health <= 0f && (name == "Head" || name == "UpperBody"))
        {
            Person.Kill();
        }
    }

    private void Stabbed(Stabbing stabbing)
    {
        CirculationBehaviour.StabWoundCount++;
    }

    // Cuts the limb out of the body: its joint goes and its links with its neighbours are cleared;
    // every node slot on both sides stays, emptied, and each neighbour keeps its own circulation links.
    internal void Detach()
    {
        if (Joint)
        {
            Destroy(Joint);
        }
        Joint = null;
        HasJoint = false;
        IsDismembered = true;
        foreach (LimbBehaviour other in ConnectedLimbs)
        {
            other.ConnectedLimbs.Remove(this);
        }
        ConnectedLimbs.Clear();
        ConnectedNodeBehaviour[] nodes = NodeBehaviour.Connections;
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i] != null)
            {
                int slot = Array.IndexOf(nodes[i].Connections, NodeBehaviour);
                if (slot >= 0)
                {
                    nodes[i].Connections[slot] = null;
                }
            }
            nodes[i] = null;
        }
        foreach (CirculationBehaviour pushed in CirculationBehaviour.PushesTo)
        {
            pushed.IsDisconnected = true;
        }
        CirculationBehaviour.PushesTo = new CirculationBehaviour[0];
        CirculationBehaviour.Source = null;
        CirculationBehaviour.IsDisconnected = true;
    }
}
