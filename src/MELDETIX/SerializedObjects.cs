using System;
using System.Collections.Generic;

namespace MELDETIX
{
    [Obsolete("Use MELDETIX.LimbRegrowth instead")]
    public struct SerializedObjects
    {
        #pragma warning disable 0649
        /// <summary>
        /// Legacy list of saved object states.
        /// </summary>
        public List<ObjectState> Objects;
        #pragma warning restore 0649
    }
}
