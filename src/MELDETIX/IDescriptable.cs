/*
 * Contract for anything that supplies a title, description text and a Sprite image.
 */
using UnityEngine;

namespace MELDETIX
{
    /// <summary>
    /// IDescriptable Interface
    /// </summary>
    public interface IDescriptable
    {
        string DescTitle();
        string Description();
        Sprite DescImage();
    }
}
