/*
 * Utility-namespace struct holding a list of ObjectState entries, not marked obsolete.
 */
using System.Collections.Generic;

namespace Utility
{
    public struct SerializedObjects
    {
        #pragma warning disable 0649
        public List<ObjectState> Objects;
        #pragma warning restore 0649
    }
}
