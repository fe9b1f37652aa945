/*
 * Obsolete wrapper around an array of LimbInfoHub, imported here under the alias LimbInformation.
 */
using System;
using LimbInformation = MELDETIX.LimbRegrowth.Data.LimbInfoHub;

namespace MELDETIX
{
    [Obsolete("Use MELDETIX.LimbRegrowth instead")]
    public struct LimbInformations
    {
        public LimbInformation[] list;
    }
}
