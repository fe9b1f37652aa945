/*
 * Groups an array of LimbInfoHub records into one struct value.
 */
namespace MELDETIX.LimbRegrowth.Data
{
    public struct LimbFormationHolders
    {
        public LimbInfoHub[] list;
    }
}
