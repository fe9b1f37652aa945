using System.Collections.Generic;
using MELDETIX.LimbRegrowth.Control;
using UnityEngine;

namespace MELDETIX
{
    /// <summary>
    /// Shared state of the library: the registered regrowth callsigners and a coroutine host for
    /// static code.
    /// </summary>
    public static class MELDETIXCore
    {
        /// <summary>
        /// Callsigners by the root transform they registered under (AbstractCallsigner.Start/OnDestroy).
        /// </summary>
        public static Dictionary<Transform, AbstractCallsigner> RegrowsSystemUsers = new Dictionary<Transform, AbstractCallsigner>();

        private static CoroutineHost _iEnumStarter;

        /// <summary>
        /// Runs coroutines for static code; made on first use (and again if destroyed) on an
        /// object of its own that outlives scene loads.
        /// </summary>
        public static MonoBehaviour IEnumStarter
        {
            get
            {
                if (_iEnumStarter == null)
                {
                    GameObject host = new GameObject("MELDETIX_IEnumStarter");
                    Object.DontDestroyOnLoad(host);
                    _iEnumStarter = host.AddComponent<CoroutineHost>();
                }
                return _iEnumStarter;
            }
        }

        /// <summary>
        /// The callsigner registered for the root of the given transform, or null.
        /// </summary>
        public static AbstractCallsigner GetRegrowSystem(Transform transform)
        {
            return RegrowsSystemUsers.TryGetValue(transform.root, out AbstractCallsigner callsigner) ? callsigner : null;
        }

        private class CoroutineHost : MonoBehaviour
        {
        }
    }
}
