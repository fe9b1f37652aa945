using System.Linq;

namespace Extensions.Effects
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Flattens the arrays into one, in order.
        /// </summary>
        public static T[] SummarizeArray<T>(this T[][] arrays)
        {
            return arrays.SelectMany(array => array).ToArray();
        }
    }
}
