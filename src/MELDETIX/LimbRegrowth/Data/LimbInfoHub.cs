/*
 * Takes a snapshot of one limb so it can be rebuilt later: the constructor fills four info records
 * from the live LimbBehaviour, one Collect method per record. References to other limbs,
 * rigidbodies and circulation parts are stored as transform path strings from
 * RegrowTools.ComputePathSE, not as object references, so RegrowTools.ComputePFromDic can map them
 * back to live limbs of the same person. Several lookups that can fail store an empty string, -1
 * or 0 instead.
 */
using System.Linq;
using MELDETIX.LimbRegrowth.Utils;
using UnityEngine;

namespace MELDETIX.LimbRegrowth.Data;

// ReSharper disable InconsistentNaming

public struct LimbInfoHub
{
    public LimbBasicInfo BasicInfo;
    public LimbCirculationInfo CirculationInfo;
    public LimbJointAndNodeInfo JointAndNodeInfo;
    public LimbDamageAndVisualInfo DamageAndVisualInfo;
    
    /// <summary>
    /// Each record is read from the limb as it stands at construction, and no Collect method uses
    /// another's result.
    /// </summary>
    public LimbInfoHub(LimbBehaviour limbBehaviour)
    {
        BasicInfo = CollectBasicInfo(limbBehaviour);
        CirculationInfo = CollectCirculationInfo(limbBehaviour);
        JointAndNodeInfo = CollectJointAndNodeInfo(limbBehaviour);
        DamageAndVisualInfo = CollectDamageAndVisualInfo(limbBehaviour);
    }

    private static LimbBasicInfo CollectBasicInfo(LimbBehaviour limbBehaviour)
    {
        string name = limbBehaviour.name;
        // The limb's own path starts at the person's transform, while every other path here starts
        // at the root; RegrowTools.ExtractlmbInfoFromHub finds this entry by comparing
        // TransformPath with the path it computes for a live limb from its root, so the two
        // strings must come out equal.
        string gameObjectTransformPath = RegrowTools.ComputePathSE(limbBehaviour.Person.transform, limbBehaviour.transform);
        // A limb with no parent stores an empty string.
        string parentTransformPath = limbBehaviour.transform.parent ? RegrowTools.ComputePathSE(limbBehaviour.transform.root, limbBehaviour.transform.parent) : string.Empty;
        // Position in Person.Limbs at snapshot time, or -1 from IndexOf if the limb is not listed.
        int limbIndex = limbBehaviour.Person.Limbs.ToList().IndexOf(limbBehaviour);
        Vector3 selfScale = limbBehaviour.transform.localScale;
        int relevantTransformIndex;
        // Any exception, such as GetComponent returning null when there is no
        // SerialiseInstructions, leaves the index at -1, the same value IndexOf gives when the
        // transform is not among RelevantTransforms.
        try
        {
            relevantTransformIndex = limbBehaviour.Person.gameObject.GetComponent<SerialiseInstructions>().RelevantTransforms.ToList().IndexOf(limbBehaviour.transform);
        }
        catch
        {
            relevantTransformIndex = -1;
        }

        return new LimbBasicInfo(name, gameObjectTransformPath, parentTransformPath, limbIndex, selfScale, relevantTransformIndex);
    }
    
    private static LimbCirculationInfo CollectCirculationInfo(LimbBehaviour limbBehaviour)
    {
        // Stored in list order; ConnectedLimbsFix resolves each path back to a limb.
        string[] connectedLimbsPath = limbBehaviour.ConnectedLimbs.Select(cl => RegrowTools.ComputePathSE(cl.transform.root, cl.transform)).ToArray();
        
        string[] pushesToPath = limbBehaviour.CirculationBehaviour.PushesTo.Select(pt => RegrowTools.ComputePathSE(pt.transform.root, pt.transform)).ToArray();
        string sourcePath;
        int indexInSource;
        // A limb with no circulation source stores an empty path and index 0, and PushesToFixer
        // restores Source only when the path is not empty.
        if (limbBehaviour.CirculationBehaviour.Source != null)
        {
            sourcePath = RegrowTools.ComputePathSE(limbBehaviour.CirculationBehaviour.Source.transform.root, limbBehaviour.CirculationBehaviour.Source.transform);
            // Slot of this limb's circulation in the source's PushesTo, or -1 when the source does
            // not list it.
            indexInSource = limbBehaviour.CirculationBehaviour.Source.PushesTo.ToList().IndexOf(limbBehaviour.CirculationBehaviour);
        }
        else
        {
            sourcePath = string.Empty;
            indexInSource = 0;
        }
        
        string nearestLimbToBrainPath = limbBehaviour.NearestLimbToBrain ? RegrowTools.ComputePathSE(limbBehaviour.NearestLimbToBrain.transform.root, limbBehaviour.NearestLimbToBrain.transform) : string.Empty;
        
        int distanceToBrain = limbBehaviour.DistanceToBrain;

        return new LimbCirculationInfo(connectedLimbsPath, pushesToPath, sourcePath, indexInSource, nearestLimbToBrainPath, distanceToBrain);
    }
    
    private static LimbJointAndNodeInfo CollectJointAndNodeInfo(LimbBehaviour limbBehaviour)
    {
        Vector2 originalJointLimits = limbBehaviour.OriginalJointLimits;

        LmbJointInfo lmbJointInfo = new LmbJointInfo(limbBehaviour);
        NodeBehInfo nodeBehInfo = new NodeBehInfo(limbBehaviour);
        
        // One SavedPsInfo per pose, at the same index as in Person.Poses; a person with no poses
        // gives an empty array.
        SavedPsInfo[] savedPsInfo = new SavedPsInfo[limbBehaviour.Person.Poses.Count];
        for (int i = 0; i < limbBehaviour.Person.Poses.Count; i++)
            savedPsInfo[i] = new SavedPsInfo(limbBehaviour.Person.Poses[i], limbBehaviour);

        string[] adjacentLimbs = limbBehaviour.SkinMaterialHandler.adjacentLimbs.Select(adj => RegrowTools.ComputePathSE(adj.transform.root, adj.transform)).ToArray();

        return new LimbJointAndNodeInfo(originalJointLimits, lmbJointInfo, nodeBehInfo, savedPsInfo, adjacentLimbs);
    }
    
    private static LimbDamageAndVisualInfo CollectDamageAndVisualInfo(LimbBehaviour limbBehaviour)
    {
        float breakingThreshold = limbBehaviour.BreakingThreshold;
        
        string shatteredConnectedTo;
        // The ConnectTo path is kept only when this limb has a ShatteredObjectGenerator whose
        // ConnectTo is set.
        if (limbBehaviour.TryGetComponent<ShatteredObjectGenerator>(out var shatteredObjectGenerator) && shatteredObjectGenerator.ConnectTo != null)
            shatteredConnectedTo = RegrowTools.ComputePathSE(shatteredObjectGenerator.ConnectTo.transform.root, shatteredObjectGenerator.ConnectTo.transform);
        else
            shatteredConnectedTo = string.Empty;

        string shatteredParent;
        // Reverse lookup: the first limb in Person.Limbs whose generator's ConnectTo is this
        // limb's rigidbody becomes shatteredParent; no match, or any exception during the search,
        // stores an empty string.
        try
        {
            // Limbs without a ShatteredObjectGenerator are passed over.
            LimbBehaviour destructibleOf = limbBehaviour.Person.Limbs.FirstOrDefault(lb => lb.TryGetComponent(out ShatteredObjectGenerator generator) && generator.ConnectTo == limbBehaviour.PhysicalBehaviour.rigidbody);
            shatteredParent = destructibleOf != null ? RegrowTools.ComputePathSE(destructibleOf.transform.root, destructibleOf.transform) : string.Empty;
        }
        catch
        {
            shatteredParent = string.Empty;
        }
        
        // Paths, in Person.Limbs order, of limbs carrying a GoreStringBehaviour whose Other is
        // this limb's rigidbody.
        string[] createdGoreScripts = limbBehaviour.Person.Limbs
            .Where(lb => lb.GetComponent<GoreStringBehaviour>() != null)
            .Where(gore => gore.GetComponent<GoreStringBehaviour>().Other == limbBehaviour.PhysicalBehaviour.rigidbody)
            .Select(gs => RegrowTools.ComputePathSE(gs.transform.root, gs.transform))
            .ToArray();
        
        SpriteRenderer spriteRenderer = limbBehaviour.PhysicalBehaviour.spriteRenderer;
        string sortingLayerName = spriteRenderer.sortingLayerName;
        int sortingOrder = spriteRenderer.sortingOrder;

        bool isZombie = limbBehaviour.IsZombie;
        
        float motorStrength = limbBehaviour.MotorStrength;
        
        return new LimbDamageAndVisualInfo(breakingThreshold, shatteredConnectedTo, shatteredParent, createdGoreScripts, sortingLayerName, sortingOrder, isZombie, motorStrength);
    }
}
