using System.Linq;
using MELDETIX.LimbRegrowth.Data;
using UnityEngine;
using Utility;

namespace MELDETIX.Tests
{
    /// <summary>
    /// Each test starts from an empty world and empty registries.
    /// </summary>
    public abstract class World
    {
        protected World()
        {
            HostGame.Reset();
            CacheLimbInfo.Cached.Clear();
            MELDETIXCore.RegrowsSystemUsers.Clear();
            PersonRecorder.RecordedPersons.Clear();
            PersonRecorder.PersonsRoots.Clear();
        }

        protected static LimbBehaviour Limb(PersonBehaviour person, string name) => person.Limbs.First(l => l.name == name);
    }
}
