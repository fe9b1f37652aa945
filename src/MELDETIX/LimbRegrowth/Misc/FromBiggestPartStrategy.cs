using System.Collections.Generic;
using MELDETIX.LimbRegrowth.Connections;
using MELDETIX.LimbRegrowth.Control;

namespace MELDETIX.LimbRegrowth.Misc
{
    /// <summary>
    /// Treats the biggest group of active limbs joined through the node graph as the present body.
    /// </summary>
    public class FromBiggestPartStrategy : IRegrowStrategy
    {
        public LimbBehaviour[] GetLimbsToGrow(AbstractCallsigner coreOperator)
        {
            HashSet<LimbBehaviour> grouped = new HashSet<LimbBehaviour>();
            List<LimbBehaviour> biggest = new List<LimbBehaviour>();
            foreach (LimbBehaviour limb in coreOperator.Pers.Limbs)
            {
                if (!limb.gameObject.activeSelf || grouped.Contains(limb))
                    continue;
                List<LimbBehaviour> group = RegConnectionManager.GetNodeConnections(limb, true);
                grouped.UnionWith(group);
                // On a tie the group found first in Pers.Limbs order is kept.
                if (group.Count > biggest.Count)
                    biggest = group;
            }
            return biggest.ToArray();
        }
    }
}
