using MELDETIX.LimbRegrowth.Control;

namespace MELDETIX.LimbRegrowth.Misc
{
    /// <summary>
    /// Clears a limb by disintegrating its PhysicalBehaviour.
    /// </summary>
    public class DisintegrateDestroyer : ILimbDestroyer
    {
        public void Destroy(LimbBehaviour limb, AbstractCallsigner controller)
        {
            limb.PhysicalBehaviour.Disintegrate();
        }
    }
}
