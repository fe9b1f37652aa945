using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;

namespace MELDETIX.LimbRegrowth.Data;

/// <summary>
/// One cached limb snapshot per person, taken once and never replaced.
/// </summary>
public static class CacheLimbInfo
{
    private static readonly Dictionary<PersonBehaviour, LimbInfoHub[]> _limbInfoCache = new();

    public static Dictionary<PersonBehaviour, LimbInfoHub[]> Cached => _limbInfoCache;

    /// <summary>
    /// Caches limb information for the specified <see cref="PersonBehaviour"/>.
    /// </summary>
    /// <param name="personBehaviour">The person whose limb information is to be cached.</param>
    public static void CachePerson(PersonBehaviour personBehaviour)
    {
        if (IsPersonCached(personBehaviour))
            return;
        
        // While the person is being sliced, collection waits 0.15 s so the snapshot is taken after
        // the cut settles.
        if (personBehaviour.GetComponent<UtilityMethods.BeingSliced>()) {
            personBehaviour.StartCoroutine(CollectWithDelay(personBehaviour));
            return;
        }

        var limbsInfo = CreateLimbsInfo(personBehaviour);
        
        Cached.Add(personBehaviour, limbsInfo);
    }
    
    private static IEnumerator CollectWithDelay(PersonBehaviour person)
    {
        yield return new WaitForSeconds(0.15f);
        
            
        LimbInfoHub[] limbsInfo = CreateLimbsInfo(person);
            
        // A snapshot taken during the wait is kept.
        Cached.TryAdd(person, limbsInfo);
    }

    /// <summary>
    /// Checks if the limb information for the specified <see cref="PersonBehaviour"/> is cached.
    /// </summary>
    /// <param name="personBehaviour">The person to check for cached information.</param>
    /// <returns>True if the person's limb information is cached, otherwise false.</returns>
    public static bool IsPersonCached(PersonBehaviour personBehaviour)
    {
        return Cached.ContainsKey(personBehaviour);
    }

    /// <summary>
    /// Retrieves the cached limb information for the specified <see cref="PersonBehaviour"/>.
    /// </summary>
    /// <param name="personBehaviour">The person whose limb information is to be retrieved.</param>
    /// <returns>An array of <see cref="LimbInfoHub"/> if cached, otherwise null.</returns>
    public static LimbInfoHub[] GetLimbInformation(PersonBehaviour personBehaviour)
    {
        if (Cached.TryGetValue(personBehaviour, out LimbInfoHub[] getLimbsInfo))
            return getLimbsInfo;
        
        return null;
    }

    private static LimbInfoHub[] CreateLimbsInfo(PersonBehaviour personBehaviour)
    {
        // Keeps the same order as Limbs, so record i matches limb i.
        return personBehaviour.Limbs.Select(limb => new LimbInfoHub(limb)).ToArray();
    }
}
