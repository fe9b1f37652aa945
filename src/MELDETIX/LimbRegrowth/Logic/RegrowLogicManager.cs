/*
 * Rebuilds a regrown limb from its LimbInfoHub snapshot: it restores disintegrated components and
 * damage, recreates the hinge joint that attaches the limb, and relinks connected limbs, adjacent
 * skin handlers, circulation and the node graph. Snapshots and the person come from the
 * AbstractCallsigner when one is given; LimbInfosOf, GetEmptyJoint and FixJoint fall back to
 * CacheLimbInfo and the limb's own Person when it is null, whereas RestoreLimb and ConnectLmb read
 * Caller members directly and need a non-null caller. Stored references are path strings resolved
 * with RegrowTools.ComputePFromDic, which throws when no limb of the person has that path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELDETIX.LimbRegrowth.ArrayFactory;
using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Utils;
using MELDETIX.Tools;
using UnityEngine;
using Utility;

namespace MELDETIX.LimbRegrowth.Logic;

public static class RegrowLogicManager
{
    /// <summary>
    /// Gives null when there is no caller and the person was never cached, and
    /// ExtractlmbInfoFromHub then throws on that null array.
    /// </summary>
    private static LimbInfoHub[] LimbInfosOf(AbstractCallsigner Caller, LimbBehaviour limbBehaviour)
    {
        return Caller != null ? Caller.LimbSerGetter : CacheLimbInfo.GetLimbInformation(limbBehaviour.Person);
    }

    /// <summary>
    /// Reuses the limb's live joint if it has one; otherwise adds a new HingeJoint2D only when the
    /// snapshot's HingeJointInfo.Inited is set, so null means no joint is to be made for this limb.
    /// A new joint gets no settings here; FixJoint fills them in.
    /// </summary>
    public static HingeJoint2D GetEmptyJoint(AbstractCallsigner Caller, LimbBehaviour limbBehaviour)
    {
        if (limbBehaviour.Joint != null)
            return limbBehaviour.Joint;

        if (RegrowTools.ExtractlmbInfoFromHub(LimbInfosOf(Caller, limbBehaviour), limbBehaviour).JointAndNodeInfo.HingeJointInfo.Inited)
        {
            limbBehaviour.Joint = limbBehaviour.gameObject.AddComponent<HingeJoint2D>();
            limbBehaviour.HasJoint = true;
            return limbBehaviour.Joint;
        }

        return null;
    }

    /// <summary>
    /// Same steps as RestoreLimbWithoutCaller, except that the caller's DestroyWires flag chooses
    /// between destroying Hover components and re-enabling Wire line renderers; a null Caller
    /// throws at that read.
    /// </summary>
    public static void RestoreLimb(AbstractCallsigner Caller, LimbBehaviour limbBehaviour)
    {
        // Restoring the paused components that were being used by disintegration before limb removal.
        PhysManipulation.RestoreCompFromDisenteg(limbBehaviour.PhysicalBehaviour);
        
        // The limb's status object, when it exists, is shown or hidden to match the global
        // ShowLimbStatus setting.
        GameObject myStatus = UtilityMethods.GetField<LimbBehaviour, GameObject>(limbBehaviour, "myStatus");
        if (myStatus)
            myStatus.SetActive(Global.main.ShowLimbStatus);
        
        limbBehaviour.ClearDamage();
        
        if (Caller.DestroyWires)
            DestroyWires(limbBehaviour);
        else
            RestoreWires(limbBehaviour);
        
        limbBehaviour.gameObject.SetActive(true);
        limbBehaviour.PhysicalBehaviour.isDisintegrated = false;
    }
    
    /// <summary>
    /// Caller-free variant: Hover components on the limb are destroyed and Wire line renderers are
    /// left as they are.
    /// </summary>
    public static void RestoreLimbWithoutCaller(LimbBehaviour limbBehaviour)
    {
        // Restoring the paused components that were being used by disintegration before limb removal.
        PhysManipulation.RestoreCompFromDisenteg(limbBehaviour.PhysicalBehaviour);
        
        GameObject myStatus = UtilityMethods.GetField<LimbBehaviour, GameObject>(limbBehaviour, "myStatus");
        if (myStatus)
            myStatus.SetActive(Global.main.ShowLimbStatus);
        
        limbBehaviour.ClearDamage();
        
        DestroyWires(limbBehaviour);
        
        limbBehaviour.gameObject.SetActive(true);
        limbBehaviour.PhysicalBehaviour.isDisintegrated = false;
    }
    
    /// <summary>
    /// Resets all skin damage: both arrays are replaced by new ones of the same length, the count
    /// and the rot and acid progress go to zero, and every damage point is then set to
    /// DamagePoint.None explicitly instead of being left as the new array's default; Sync is called
    /// only after all of this.
    /// </summary>
    public static void ClearDamage(this LimbBehaviour limbBehaviour)
    {
        limbBehaviour.SkinMaterialHandler.damagePoints = new Vector4[limbBehaviour.SkinMaterialHandler.damagePoints.Length];
        limbBehaviour.SkinMaterialHandler.damagePointTimeStamps = new float[limbBehaviour.SkinMaterialHandler.damagePointTimeStamps.Length];
        limbBehaviour.SkinMaterialHandler.currentDamagePointCount = 0;
        limbBehaviour.SkinMaterialHandler.RottenProgress = 0f;
        limbBehaviour.SkinMaterialHandler.AcidProgress = 0f;
        for (int i = 0; i < limbBehaviour.SkinMaterialHandler.damagePoints.Length; i++)
            limbBehaviour.SkinMaterialHandler.damagePoints[i] = DamagePoint.None;

        limbBehaviour.SkinMaterialHandler.Sync();
    }
    
    public static void FixJoint(AbstractCallsigner Caller, LimbBehaviour limbBehaviour)
    {
        // With no caller, the person's cached limb info and the limb's own person stand in.
        LimbInfoHub[] limbInfos = LimbInfosOf(Caller, limbBehaviour);
        PersonBehaviour person = Caller != null ? Caller.Pers : limbBehaviour.Person;
        LimbInfoHub actualLimbinfo = RegrowTools.ExtractlmbInfoFromHub(limbInfos, limbBehaviour);
        LmbJointInfo lmbjointinfo = actualLimbinfo.JointAndNodeInfo.HingeJointInfo;
        LimbBehaviour connectedBody = null;
        
        // Case one: the snapshot's AttachedHingePaths lists limbs whose joints connect to this
        // one, and the first whose limb is active becomes connectedBody. An empty list, no active
        // match or an unresolvable path throws and is swallowed, leaving connectedBody null.
        try
        {
            connectedBody = RegrowTools.ComputePFromDic(person, lmbjointinfo.AttachedHingePaths.Where(path => RegrowTools.ComputePFromDic(person, path).gameObject.activeSelf).First());
        }
        catch { }
        
        if (connectedBody != null)
        {
            // The regrown limb is moved to the neighbour's position and given its rigidbody
            // rotation, in degrees as Quaternion.Euler expects, before the neighbour's joint is
            // pointed at it.
            limbBehaviour.transform.position = connectedBody.transform.position;
            // The joint lives on the neighbour, so it is fetched or created there and configured
            // from the neighbour's own snapshot entry; a null joint means nothing is reconnected,
            // though NoChildCollide still runs.
            HingeJoint2D joint = GetEmptyJoint(Caller, connectedBody);
            if (joint != null)
            {
                LmbJointInfo connBodyjointinfo = RegrowTools.ExtractlmbInfoFromHub(limbInfos, connectedBody).JointAndNodeInfo.HingeJointInfo;

                // Automatic anchoring is switched off so the stored anchors are used as they are;
                // AnchorFixer sets it back later.
                joint.autoConfigureConnectedAnchor = false;
                joint.anchor = connBodyjointinfo.Anchor;
                joint.connectedAnchor = connBodyjointinfo.ConnectedAnchor;

                connectedBody.BreakingThreshold = RegrowTools.ExtractlmbInfoFromHub(limbInfos, connectedBody).DamageAndVisualInfo.BreakingThreshold;
                joint.breakForce = connBodyjointinfo.BreakForce;
                joint.breakTorque = connBodyjointinfo.BreakTorque;
                joint.limits = connBodyjointinfo.JointAngleLimits;
                
                limbBehaviour.transform.rotation = Quaternion.Euler(0f, 0f, connectedBody.PhysicalBehaviour.rigidbody.rotation);
                joint.connectedBody = limbBehaviour.PhysicalBehaviour.rigidbody;
                joint.useLimits = connBodyjointinfo.UseLimits;
                
                // The motor runs at speed 0 with the neighbour's MotorStrength as maximum torque,
                // and the neighbour is registered as jointed and not dismembered.
                joint.useMotor = true;

                connectedBody.Joint = joint;
                connectedBody.HasJoint = true;
                connectedBody.IsDismembered = false;

                joint.motor = new JointMotor2D { maxMotorTorque = connectedBody.MotorStrength, motorSpeed = 0f };

                MELDETIXCore.IEnumStarter.StartCoroutine(AnchorFixer(connectedBody, connBodyjointinfo));
            }
        }
        else
        {
            // Case two: no active neighbour attaches to this limb, so if the limb had its own
            // joint in the snapshot it is rebuilt here, pointing at ConnectedBodyPath. Unlike case
            // one, a path that no longer resolves throws, and an inactive target leaves the limb
            // without a joint.
            if (lmbjointinfo.Inited)
            {
                LimbBehaviour connectedBodyPrevious = RegrowTools.ComputePFromDic(person, lmbjointinfo.ConnectedBodyPath);
                if (connectedBodyPrevious.gameObject.activeSelf)
                {
                    limbBehaviour.transform.position = connectedBodyPrevious.transform.position;
            
                    HingeJoint2D comJoint = GetEmptyJoint(Caller, limbBehaviour);

                    if (comJoint != null)
                    {
                        comJoint.autoConfigureConnectedAnchor = false;
                        comJoint.anchor = lmbjointinfo.Anchor;
                        comJoint.connectedAnchor = lmbjointinfo.ConnectedAnchor;
                
                        limbBehaviour.BreakingThreshold = actualLimbinfo.DamageAndVisualInfo.BreakingThreshold;
                        comJoint.breakForce = lmbjointinfo.BreakForce;
                        comJoint.breakTorque = lmbjointinfo.BreakTorque;
                        comJoint.limits = lmbjointinfo.JointAngleLimits;

                        limbBehaviour.transform.rotation = Quaternion.Euler(0f, 0f, connectedBodyPrevious.PhysicalBehaviour.rigidbody.rotation);
                        comJoint.connectedBody = connectedBodyPrevious.PhysicalBehaviour.rigidbody;
                        comJoint.useLimits = lmbjointinfo.UseLimits;
                
                        comJoint.useMotor = true;

                        limbBehaviour.Joint = comJoint;
                        limbBehaviour.HasJoint = true;
                        limbBehaviour.IsDismembered = false;
                        comJoint.motor = new JointMotor2D { maxMotorTorque = limbBehaviour.MotorStrength, motorSpeed = 0f };

                        MELDETIXCore.IEnumStarter.StartCoroutine(AnchorFixer(limbBehaviour, lmbjointinfo));
                    }
                }
            }
        }
        
        // Called for the whole person on every path out of FixJoint, whether or not a joint was
        // rebuilt.
        UtilityCoreMethods.NoChildCollide(person.gameObject);
    }

    /// <summary>
    /// Waits 1.5 s of scaled time, then keeps waiting frame by frame while the game is paused or
    /// the time scale is below 0.99, and only then restores automatic anchoring to the snapshot's
    /// wasInitiallyAuto. The null checks cover the limb or its joint being destroyed during the
    /// wait.
    /// </summary>
    private static IEnumerator AnchorFixer(LimbBehaviour limb, LmbJointInfo jointInfo)
    {
        yield return new WaitForSeconds(1.5f);
        while (Global.main.Paused || Time.timeScale < 0.99f) yield return null;
        if (limb != null && limb.Joint != null)
            limb.Joint.autoConfigureConnectedAnchor = jointInfo.wasInitiallyAuto;
    }

    /// <summary>
    /// Re-enables every LineRenderer named "Wire" on the limb or its children;
    /// GetComponentsInChildren skips inactive children by default, so those keep their state.
    /// </summary>
    public static void RestoreWires(LimbBehaviour limbBehaviour)
    {
        LineRenderer[] renderers = limbBehaviour.gameObject.GetComponentsInChildren<LineRenderer>();
        foreach (var linerenderer in renderers)
            if (linerenderer.gameObject.name == "Wire")
                linerenderer.enabled = true;
    }
    
    /// <summary>
    /// Only Hover components on the limb's own GameObject are destroyed, each in its own try so one
    /// failure does not stop the rest.
    /// </summary>
    public static void DestroyWires(LimbBehaviour limbBehaviour)
    {
        Hover[] hovers = limbBehaviour.gameObject.GetComponents<Hover>();
        foreach (Hover hover in hovers)
            try { UtilityMethods.Destroy(hover, 0f); } catch { }
    }

    /// <summary>
    /// Needs a non-null Caller, whose LimbSerGetter and Pers are used throughout. Each fixer
    /// rebuilds one set of links from the same snapshot entry, and IsDismembered is cleared only
    /// after all four have run without throwing.
    /// </summary>
    public static void ConnectLmb(AbstractCallsigner Caller, LimbBehaviour lmb)
    {
        LimbInfoHub limbInfo = RegrowTools.ExtractlmbInfoFromHub(Caller.LimbSerGetter, lmb);
        ConnectedLimbsFix(Caller, lmb, limbInfo);
        FixAdjacentLmb(Caller, lmb, limbInfo);
        PushesToFixer(Caller, lmb, limbInfo);
        NodeBehFix(Caller, lmb, limbInfo);
        lmb.IsDismembered = false;
    }

    private static void NodeBehFix(AbstractCallsigner Caller, LimbBehaviour lmb, LimbInfoHub limbInfo)
    {
        NodeBehInfo nodeInfo = limbInfo.JointAndNodeInfo.NodeInfo;
        // Connections is rebuilt in snapshot order, one resolved node per stored path.
        lmb.NodeBehaviour.Connections = new ConnectedNodeBehaviour[nodeInfo.ConnectionsTransformPaths.Length];
        for (int i = 0; i < nodeInfo.ConnectionsTransformPaths.Length; i++)
            lmb.NodeBehaviour.Connections[i] = RegrowTools.ComputePFromDic(Caller.Pers, nodeInfo.ConnectionsTransformPaths[i]).NodeBehaviour;
        
        // Each entry maps a neighbour's path to the slot in that neighbour's Connections that must
        // point back at this node, so both sides are linked again; an index past the neighbour's
        // array length throws.
        foreach (KeyValuePair<string, int> entry in nodeInfo.IndexInConnections)
            RegrowTools.ComputePFromDic(Caller.Pers, entry.Key).NodeBehaviour.Connections[entry.Value] = lmb.NodeBehaviour;
        
        // Value and IsRoot come back from the snapshot before RootPropagation runs on the rebuilt
        // node.
        lmb.NodeBehaviour.Value = nodeInfo.Value;
        lmb.NodeBehaviour.IsRoot = nodeInfo.IsRoot;
        
        lmb.NodeBehaviour.RootPropagation();
    }
    
    private static void ConnectedLimbsFix(AbstractCallsigner Caller, LimbBehaviour lmb, LimbInfoHub limbInfo)
    {
        lmb.ConnectedLimbs = new List<LimbBehaviour>();
        foreach (LimbBehaviour connectedLimb in limbInfo.CirculationInfo.ConnectedLimbsPath.Select(connectedLimbPath => RegrowTools.ComputePFromDic(Caller.Pers, connectedLimbPath)))
        {
            // Limbs contained in the array GetLimbToGrowArray returns for this caller are skipped,
            // and that array is fetched again for each connected limb; every other limb gets the
            // link in both directions and loses its dismembered flag.
            if (!RegrowArrayFactory.GetLimbToGrowArray(Caller).Contains(connectedLimb))
            {
                connectedLimb.IsDismembered = false;
                lmb.ConnectedLimbs.Add(connectedLimb);
                connectedLimb.ConnectedLimbs.Add(lmb);
            }
        }
    }
    
    private static void FixAdjacentLmb(AbstractCallsigner Caller, LimbBehaviour lmb, LimbInfoHub limbInfo)
    {
        lmb.SkinMaterialHandler.adjacentLimbs = new SkinMaterialHandler[limbInfo.JointAndNodeInfo.AdjacentLimbs.Length];
        for (int i = 0; i < limbInfo.JointAndNodeInfo.AdjacentLimbs.Length; i++)
            lmb.SkinMaterialHandler.adjacentLimbs[i] = RegrowTools.ComputePFromDic(Caller.Pers, limbInfo.JointAndNodeInfo.AdjacentLimbs[i]).SkinMaterialHandler;
    }
    
    private static void PushesToFixer(AbstractCallsigner Caller, LimbBehaviour lmb, LimbInfoHub limbInfo)
    {
        lmb.CirculationBehaviour.PushesTo = new CirculationBehaviour[limbInfo.CirculationInfo.PushToLimbsPath.Length];
        for (int i = 0; i < limbInfo.CirculationInfo.PushToLimbsPath.Length; i++)
        {
            lmb.CirculationBehaviour.PushesTo[i] = RegrowTools.ComputePFromDic(Caller.Pers, limbInfo.CirculationInfo.PushToLimbsPath[i]).CirculationBehaviour;
            // Every stored target goes back into PushesTo, but only active targets have
            // IsDisconnected cleared; an inactive one keeps its current flag.
            if (lmb.CirculationBehaviour.PushesTo[i].gameObject.activeSelf)
                lmb.CirculationBehaviour.PushesTo[i].IsDisconnected = false;
        }
        // An empty SourcePath means the limb had no source when the snapshot was taken, so Source
        // is left untouched.
        if (limbInfo.CirculationInfo.SourcePath != "")
            lmb.CirculationBehaviour.Source = RegrowTools.ComputePFromDic(Caller.Pers, limbInfo.CirculationInfo.SourcePath).CirculationBehaviour;

        // Pumping returns to its initial state, and this limb's circulation is marked connected
        // whatever the state of its targets.
        lmb.CirculationBehaviour.IsPump = lmb.CirculationBehaviour.WasInitiallyPumping;
        lmb.CirculationBehaviour.IsDisconnected = false;
    }
}
