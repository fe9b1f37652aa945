/*
 * Keeps static registries of people. Start adds the PersonBehaviour to a set and maps its
 * transform to it, then caches its limb data, and OnDestroy removes both entries. The collections
 * are static, so all instances share them.
 */
using UnityEngine;
using System.Collections.Generic;
using MELDETIX.LimbRegrowth.Data;

namespace Utility
{
    public class PersonRecorder : MonoBehaviour
    {
        public static HashSet<PersonBehaviour> RecordedPersons = new HashSet<PersonBehaviour>();
        public static Dictionary<Transform, PersonBehaviour> PersonsRoots = new Dictionary<Transform, PersonBehaviour>();

        private void Start()
        {
            var p = gameObject.GetComponent<PersonBehaviour>();
            RecordedPersons.Add(p);
            // Dictionary.Add throws if this transform is already a key, for example when a second
            // recorder sits on the same object.
            PersonsRoots.Add(transform, p);
            CacheLimbInfo.CachePerson(p);
        }

        private void OnDestroy()
        {
            RecordedPersons.Remove(gameObject.GetComponent<PersonBehaviour>());
            PersonsRoots.Remove(transform);
        }
    }
}
