/*
 * Contract for removing a limb, given its AbstractCallsigner controller as context.
 */
using MELDETIX.LimbRegrowth.Control;

namespace MELDETIX.LimbRegrowth.Misc
{
    public interface ILimbDestroyer
    {
        void Destroy(LimbBehaviour limb, AbstractCallsigner controller);
    }
}
