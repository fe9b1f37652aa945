/*
 * Strategy that returns, for a controller, the limb array RegrowArrayFactory treats as already
 * grown.
 */
using MELDETIX.LimbRegrowth.Connections;
using MELDETIX.LimbRegrowth.Control;

namespace MELDETIX.LimbRegrowth.Misc
{
    public interface IRegrowStrategy
    {
        LimbBehaviour[] GetLimbsToGrow(AbstractCallsigner coreOperator);
    }
}
