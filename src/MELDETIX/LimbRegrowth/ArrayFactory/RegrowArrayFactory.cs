/*
 * Picks the next limb to regrow. The caller's regrow strategy reports a set of limbs, and the
 * body's other limbs count as missing. It returns the first missing limb that touches the reported
 * set, trying the hinge joint's attached body first and then the limb's connection graph.
 */
using System.Collections.Generic;
using System.Linq;
using MELDETIX.LimbRegrowth.Connections;
using MELDETIX.LimbRegrowth.Control;
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Utils;

namespace MELDETIX.LimbRegrowth.ArrayFactory
{
    public class RegrowArrayFactory
    {
        #region Methods

        /// <summary>
        /// Returns Caller.Pers.Limbs minus the strategy's list, in body order; for example, limbs
        /// A, B and C with A and C reported give [B].
        /// </summary>
        public static LimbBehaviour[] GetLimbToGrowArray(AbstractCallsigner Caller)
        {
            var presentLimbs = Caller.RegrowStrategy.GetLimbsToGrow(Caller);
            var missingLimbs = new List<LimbBehaviour>();
            foreach (var limb in Caller.Pers.Limbs.Where(limb => !presentLimbs.Contains(limb)))
                missingLimbs.Add(limb);
            return missingLimbs.ToArray();
        }

        public static LimbBehaviour GrowArrayStep(AbstractCallsigner Caller)
        {
            var parentStrategy = Caller?.RegrowStrategy;

            // Without a strategy, the parts connected to the root stand in as the grown set.
            var connectedAct = parentStrategy != null
                ? parentStrategy.GetLimbsToGrow(Caller).ToList()
                : RegConnectionManager.GetConnectedActParts(Caller.GetRoot()).ToList();

            foreach (var limb in GetLimbToGrowArray(Caller))
            {
                var jointInf = RegrowTools.ExtractlmbInfoFromHub(Caller.LimbSerGetter, limb)
                    .JointAndNodeInfo.HingeJointInfo;
                // Hinge data is used only when Inited is set; otherwise the connection-graph check
                // below decides.
                if (jointInf.Inited)
                {
                    var attachBody = RegrowTools.ComputePFromDic(Caller.Pers,
                        jointInf.AttachedBodyPath);
                    if (connectedAct.Contains(attachBody))
                        return limb;
                }

                // More Robust method, chances are that the body is
                // a little bit different.
                var nxtLimbs =
                    RegConnectionManager.GetAllConnectedNodes(Caller.LimbSerGetter,
                        limb, false);

                if (nxtLimbs.Any(nLimb => connectedAct.Contains(nLimb)))
                    return limb;
            }
            // Null means no missing limb touches the grown set yet, so nothing can regrow on this
            // call.
            return null;
        }

        #endregion
    }
}
