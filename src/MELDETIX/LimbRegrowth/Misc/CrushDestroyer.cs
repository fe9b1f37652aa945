using MELDETIX.LimbRegrowth.Control;

namespace MELDETIX.LimbRegrowth.Misc
{
    /// <summary>
    /// Clears a limb by crushing it.
    /// </summary>
    public class CrushDestroyer : ILimbDestroyer
    {
        public void Destroy(LimbBehaviour limb, AbstractCallsigner controller)
        {
            limb.Crush();
        }
    }
}
