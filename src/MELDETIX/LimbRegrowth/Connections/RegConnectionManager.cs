/*
 * Collects the limbs linked to a starting limb, either by walking the live node graph or by
 * resolving connection paths stored in a LimbInfoHub. GetConnectedActParts builds on
 * GetNodeConnections' iterative depth-first walk; GetAllConnectedNodes turns stored paths back
 * into limbs of the same person.
 */
#pragma warning disable 
using MELDETIX.LimbRegrowth.Data;
using MELDETIX.LimbRegrowth.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace MELDETIX.LimbRegrowth.Connections
{
    public class RegConnectionManager
    {
        public static List<LimbBehaviour> GetNodeConnections(LimbBehaviour startLimb, bool onlyActive=false)
        {
            // The visited set stops cycles, since a link is seen from both ends; a limb pushed
            // twice is skipped on its second pop.
            HashSet<LimbBehaviour> visited = new HashSet<LimbBehaviour>();
            List<LimbBehaviour> connectedLimbs = new List<LimbBehaviour>();
            Stack<LimbBehaviour> stack = new Stack<LimbBehaviour>();
            stack.Push(startLimb);
            while (stack.Count > 0) {
                LimbBehaviour limb = stack.Pop();
                if (!visited.Contains(limb)) {
                    visited.Add(limb);
                    connectedLimbs.Add(limb);
                    foreach (var conLimb in limb.ConnectedLimbs) {
                    if (onlyActive && !conLimb.gameObject.activeSelf) continue;
                    // A neighbour is followed only if its node reports a link back to this limb's
                    // node, so a one-sided link is not crossed.
                    if (conLimb.NodeBehaviour.IsConnectedTo(limb.NodeBehaviour) && !visited.Contains(conLimb))
                            stack.Push(conLimb);
                    }
                }
            }
            return connectedLimbs;
        }
        public static LimbBehaviour[] GetAllConnectedNodes(LimbInfoHub[] oldinfoArray, LimbBehaviour limb, bool refresh = false)
        {
            List<LimbBehaviour> limbBehaviours = new List<LimbBehaviour>();
            // With refresh set, paths come from a fresh LimbInfoHub of the limb's current state
            // instead of the stored array.
            var limbInf = refresh ? new LimbInfoHub(limb) : RegrowTools.ExtractlmbInfoFromHub(oldinfoArray, limb);
            foreach (var path in limbInf.CirculationInfo.ConnectedLimbsPath)
            {
                limbBehaviours.Add(RegrowTools.ComputePFromDic(limb.Person, path));
            }
            return limbBehaviours.ToArray();
        }

        public static LimbBehaviour[] GetConnectedActParts(LimbBehaviour limbBehaviour)
        {
            // Inactive limbs are still walked through, so an active limb reachable only across an
            // inactive one is kept.
            return GetNodeConnections(limbBehaviour).Where(l=>l.gameObject.activeSelf).ToArray();
        }
    }
}
#pragma warning restore
