using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Utils;
using System;
using System.Linq;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Provides utility methods for modifying joint properties at runtime, 
    /// including connected anchors, general anchors, and angle limits of HingeJoint2D components.
    /// Also updates corresponding limb regeneration data stored in MELDETIX.
    /// </summary>
    public static class JointController
    {
        /// <summary>
        /// Updates the connected anchor of a HingeJoint2D with a slight delay
        /// and synchronizes the change with limb regeneration data.
        /// </summary>
        /// <param name="obj">The GameObject containing the HingeJoint2D.</param>
        /// <param name="connectedAnchor">New connected anchor position.</param>
        public static void RemakeConnectedAnchor(GameObject obj, Vector2 connectedAnchor)
        {
            // Both the joint change and the saved-data update run 0.05 s after the call, not at
            // call time. Code that reads the joint right after calling still sees the old value.
            UtilityMethods.DelayedInvoke(0.05f, () =>
            {
                // Without a HingeJoint2D the joint is left alone, but the saved regrowth data
                // below is still updated.
                if (obj.TryGetComponent<HingeJoint2D>(out var joint))
                {
                    joint.connectedAnchor = connectedAnchor;
                }
                // Saved data changes only for a person recorded under this root whose limb info is
                // already cached.
                if (PersonRecorder.PersonsRoots.TryGetValue(obj.transform.root, out var person) && CacheLimbInfo.IsPersonCached(person))
                {
                    var infoHub = CacheLimbInfo.GetLimbInformation(person);
                    // obj must be the GameObject of one of the person's limbs, or First throws.
                    var lmbinfo = RegrowTools.ExtractlmbInfoFromHub(infoHub, person.Limbs.Where(x => x.gameObject == obj).First());
                    // Each level is written back to its parent, innermost first, so lmbinfo holds
                    // the new value whether or not these members return copies.
                    var limbJointNodeInfo = lmbinfo.JointAndNodeInfo;
                    var hingeInfo = limbJointNodeInfo.HingeJointInfo;
                    hingeInfo.ConnectedAnchor = connectedAnchor;
                    limbJointNodeInfo.HingeJointInfo = hingeInfo;
                    lmbinfo.JointAndNodeInfo = limbJointNodeInfo;
                    var regrowSystem = MELDETIX.MELDETIXCore.GetRegrowSystem(obj.transform);
                    // Without a regrow system the edited lmbinfo is built but never stored.
                    if (regrowSystem)
                    {
                        // Entries are matched by transform path, and the first match is replaced.
                        var index = Array.FindIndex(regrowSystem.LimbSerGetter, x => x.BasicInfo.TransformPath == lmbinfo.BasicInfo.TransformPath);
                        regrowSystem.LimbSerGetter[index] = lmbinfo;
                    }
                }
            });
        }

        /// <summary>
        /// Updates the general anchor of a HingeJoint2D with a slight delay
        /// and synchronizes the change with limb regeneration data.
        /// </summary>
        /// <param name="obj">The GameObject containing the HingeJoint2D.</param>
        /// <param name="anchor">New general anchor position.</param>
        public static void RemakeGeneralAnchor(GameObject obj, Vector2 anchor)
        {
            // Same sequence as RemakeConnectedAnchor, but it sets the joint's own anchor and the
            // saved Anchor.
            UtilityMethods.DelayedInvoke(0.05f, () =>
            {
                if (obj.TryGetComponent<HingeJoint2D>(out var joint))
                {
                    joint.anchor = anchor;
                }
                if (PersonRecorder.PersonsRoots.TryGetValue(obj.transform.root, out var person) && CacheLimbInfo.IsPersonCached(person))
                {
                    var infoHub = CacheLimbInfo.GetLimbInformation(person);
                    var lmbinfo = RegrowTools.ExtractlmbInfoFromHub(infoHub, person.Limbs.Where(x => x.gameObject == obj).First());
                    var limbJointNodeInfo = lmbinfo.JointAndNodeInfo;
                    var hingeInfo = limbJointNodeInfo.HingeJointInfo;
                    hingeInfo.Anchor = anchor;
                    limbJointNodeInfo.HingeJointInfo = hingeInfo;
                    lmbinfo.JointAndNodeInfo = limbJointNodeInfo;
                    var regrowSystem = MELDETIX.MELDETIXCore.GetRegrowSystem(obj.transform);
                    if (regrowSystem)
                    {
                        var index = Array.FindIndex(regrowSystem.LimbSerGetter, x => x.BasicInfo.TransformPath == lmbinfo.BasicInfo.TransformPath);
                        regrowSystem.LimbSerGetter[index] = lmbinfo;
                    }
                }
            });
        }

        /// <summary>
        /// Updates the joint angle limits of a HingeJoint2D with a slight delay
        /// and synchronizes the change with limb regeneration data.
        /// </summary>
        /// <param name="obj">The GameObject containing the HingeJoint2D.</param>
        /// <param name="limits">New joint angle limits.</param>
        public static void RemakeLimits(GameObject obj, JointAngleLimits2D limits)
        {
            // Same sequence as RemakeConnectedAnchor, but it sets the angle limits on the joint
            // and in the saved JointAngleLimits.
            UtilityMethods.DelayedInvoke(0.05f, () =>
            {
                if (obj.TryGetComponent<HingeJoint2D>(out var joint))
                {
                    joint.limits = limits;
                }
                if (PersonRecorder.PersonsRoots.TryGetValue(obj.transform.root, out var person) && CacheLimbInfo.IsPersonCached(person))
                {
                    var infoHub = CacheLimbInfo.GetLimbInformation(person);
                    var lmbinfo = RegrowTools.ExtractlmbInfoFromHub(infoHub, person.Limbs.Where(x => x.gameObject == obj).First());
                    var limbJointNodeInfo = lmbinfo.JointAndNodeInfo;
                    var hingeInfo = limbJointNodeInfo.HingeJointInfo;
                    hingeInfo.JointAngleLimits = limits;
                    limbJointNodeInfo.HingeJointInfo = hingeInfo;
                    lmbinfo.JointAndNodeInfo = limbJointNodeInfo;
                    var regrowSystem = MELDETIX.MELDETIXCore.GetRegrowSystem(obj.transform);
                    if (regrowSystem)
                    {
                        var index = Array.FindIndex(regrowSystem.LimbSerGetter, x => x.BasicInfo.TransformPath == lmbinfo.BasicInfo.TransformPath);
                        regrowSystem.LimbSerGetter[index] = lmbinfo;
                    }
                }
            });
        }
    }
}
