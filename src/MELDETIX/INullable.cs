/*
 * Contract with a single Nullify method and no return value.
 */
namespace MELDETIX
{
    public interface INullable
    {
        void Nullify();
    }
}
