// Stand-in of the host game's own part: spawning a human and resetting the host's state.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class HostGame
{
    // Name, parent, local position, box size, joint limits. UpperBody (the chest) is the root node.
    private static readonly (string Name, string Parent, Vector2 Position, Vector2 Size, float Min, float Max)[] Body =
    {
        ("Head", "UpperBody", new Vector2(0f, 0.95f), new Vector2(0.3f, 0.3f), -40f, 30f),
        ("UpperBody", null, new Vector2(0f, 0.6f), new Vector2(0.3f, 0.3f), 0f, 0f),
        ("MiddleBody", "UpperBody", new Vector2(0f, 0.3f), new Vector2(0.28f, 0.3f), -20f, 20f),
        ("LowerBody", "MiddleBody", new Vector2(0f, 0f), new Vector2(0.3f, 0.3f), -20f, 20f),
        ("UpperLegFront", "LowerBody", new Vector2(0f, -0.4f), new Vector2(0.15f, 0.5f), -90f, 30f),
        ("LowerLegFront", "UpperLegFront", new Vector2(0f, -0.9f), new Vector2(0.14f, 0.5f), 0f, 120f),
        ("FootFront", "LowerLegFront", new Vector2(0.05f, -1.2f), new Vector2(0.25f, 0.1f), -30f, 30f),
        ("UpperLeg", "LowerBody", new Vector2(0f, -0.4f), new Vector2(0.15f, 0.5f), -90f, 30f),
        ("LowerLeg", "UpperLeg", new Vector2(0f, -0.9f), new Vector2(0.14f, 0.5f), 0f, 120f),
        ("Foot", "LowerLeg", new Vector2(0.05f, -1.2f), new Vector2(0.25f, 0.1f), -30f, 30f),
        ("UpperArmFront", "UpperBody", new Vector2(0f, 0.5f), new Vector2(0.12f, 0.45f), -150f, 150f),
        ("LowerArmFront", "UpperArmFront", new Vector2(0f, 0.05f), new Vector2(0.11f, 0.45f), -140f, 0f),
        ("UpperArm", "UpperBody", new Vector2(0f, 0.5f), new Vector2(0.12f, 0.45f), -150f, 150f),
        ("LowerArm", "UpperArm", new Vector2(0f, 0.05f), new Vector2(0.11f, 0.45f), -140f, 0f),
    };

    public static PersonBehaviour SpawnHuman(Vector2 position)
    {
        GameObject root = new GameObject("Human");
        root.transform.position = position;
        PersonBehaviour person = root.AddComponent<PersonBehaviour>();
        root.AddComponent<DisintegrationCounterBehaviour>();
        Dictionary<string, LimbBehaviour> limbs = new Dictionary<string, LimbBehaviour>();
        foreach (var part in Body)
        {
            limbs[part.Name] = MakeLimb(root.transform, part.Name, part.Position, part.Size, person);
        }
        person.Limbs = Body.Select(p => limbs[p.Name]).ToArray();
        root.AddComponent<SerialiseInstructions>().RelevantTransforms = person.Limbs.Select(l => l.transform).ToArray();
        root.AddComponent<AudioSourceTimeScaleBehaviour>();

        foreach (var part in Body.Where(p => p.Parent != null))
        {
            LimbBehaviour limb = limbs[part.Name];
            LimbBehaviour parent = limbs[part.Parent];
            HingeJoint2D joint = limb.gameObject.AddComponent<HingeJoint2D>();
            // The hinge sits on the limb's edge that faces its parent.
            Vector2 parentPosition = Body.First(p => p.Name == part.Parent).Position;
            Vector2 hinge = part.Position + new Vector2(0f, (parentPosition.y > part.Position.y ? 0.5f : -0.5f) * part.Size.y);
            joint.autoConfigureConnectedAnchor = false;
            joint.connectedBody = parent.PhysicalBehaviour.rigidbody;
            joint.anchor = hinge - part.Position;
            joint.connectedAnchor = hinge - parentPosition;
            joint.limits = new JointAngleLimits2D { min = part.Min, max = part.Max };
            joint.useLimits = true;
            limb.Joint = joint;
            limb.HasJoint = true;
            limb.OriginalJointLimits = new Vector2(part.Min, part.Max);
            limb.NearestLimbToBrain = parent;
            limb.ConnectedLimbs.Add(parent);
            parent.ConnectedLimbs.Add(limb);
            limb.NodeBehaviour.Connections = limb.NodeBehaviour.Connections.Append(parent.NodeBehaviour).ToArray();
            parent.NodeBehaviour.Connections = parent.NodeBehaviour.Connections.Append(limb.NodeBehaviour).ToArray();
            limb.CirculationBehaviour.Source = parent.CirculationBehaviour;
            parent.CirculationBehaviour.PushesTo = parent.CirculationBehaviour.PushesTo.Append(limb.CirculationBehaviour).ToArray();
        }
        LimbBehaviour head = limbs["Head"];
        LimbBehaviour chest = limbs["UpperBody"];
        head.NearestLimbToBrain = null;
        chest.NearestLimbToBrain = head;
        chest.NodeBehaviour.IsRoot = true;
        chest.NodeBehaviour.RootPropagation();
        chest.CirculationBehaviour.IsPump = true;
        chest.CirculationBehaviour.WasInitiallyPumping = true;
        foreach (LimbBehaviour limb in person.Limbs)
        {
            limb.DistanceToBrain = limb == head ? 0 : limb.NodeBehaviour.Value + 1;
            limb.SkinMaterialHandler.adjacentLimbs = limb.ConnectedLimbs.Select(l => l.SkinMaterialHandler).ToArray();
        }
        limbs["LowerArmFront"].gameObject.AddComponent<GripBehaviour>();
        limbs["LowerArm"].gameObject.AddComponent<GripBehaviour>();

        person.CreatePose();
        person.Poses[0].Name = "Stand";
        RagdollPose sit = new RagdollPose { Name = "Sit" };
        foreach (LimbBehaviour limb in person.Limbs)
        {
            float angle = limb.name.StartsWith("UpperLeg") ? -90f : limb.name.StartsWith("LowerLeg") ? 90f : 0f;
            sit.Angles.Add(new RagdollPose.LimbPose(limb, angle));
        }
        sit.ConstructDictionary();
        person.Poses.Add(sit);
        return person;
    }

    private static LimbBehaviour MakeLimb(Transform root, string name, Vector2 position, Vector2 size, PersonBehaviour person)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(root);
        gameObject.transform.localPosition = position;
        // Layer 9 holds the host's physical objects; a blade's default mask takes it.
        gameObject.layer = 9;
        gameObject.AddComponent<Rigidbody2D>();
        gameObject.AddComponent<BoxCollider2D>().size = size;
        SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
        Material material = new Material(Shader.Find("Sprites/Default"));
        material.SetTexture("_BoneTex", new Texture2D(16, 16));
        renderer.material = material;
        PhysicalBehaviour physical = gameObject.AddComponent<PhysicalBehaviour>();
        physical.Properties = new PhysicalProperties { Softness = 1f };
        LimbBehaviour limb = gameObject.AddComponent<LimbBehaviour>();
        limb.Person = person;
        limb.PhysicalBehaviour = physical;
        limb.SkinMaterialHandler = gameObject.AddComponent<SkinMaterialHandler>();
        limb.SkinMaterialHandler.renderer = renderer;
        limb.CirculationBehaviour = gameObject.AddComponent<CirculationBehaviour>();
        limb.CirculationBehaviour.AddLiquid(limb.GetOriginalBloodType(), 1f);
        limb.NodeBehaviour = gameObject.AddComponent<ConnectedNodeBehaviour>();
        gameObject.AddComponent<SerialisableIdentity>();
        return limb;
    }

    // Empties the world and the host's static state, for a fresh start.
    public static void Reset()
    {
        Frames.ResetWorld();
        Global.main = new Global();
        UserPreferenceManager.Current = new UserPreferences();
        IgnoreCollisionStackController.Clear();
        ModAPI.Reset();
    }
}
