/*
 * Maps between limbs and the transform path strings that LimbInfoHub snapshots store, and runs a
 * delayed action through a temporary GameObject. ComputePathSE builds root-relative paths and
 * memoises them per end transform; MarkTransformModified drops the cached paths of a transform and
 * all its descendants so the next lookup rebuilds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELDETIX.LimbRegrowth.Data;
using UnityEngine;

namespace MELDETIX.LimbRegrowth.Utils;

public static class RegrowTools
{
    /// <summary>
    /// Returns the first snapshot entry whose TransformPath equals the live limb's path; throws if
    /// none matches or the array is null.
    /// </summary>
    public static LimbInfoHub ExtractlmbInfoFromHub(LimbInfoHub[] limbinfoArray, LimbBehaviour limbBehaviour)
    {
        return limbinfoArray.Where(limbInfo => limbInfo.BasicInfo.TransformPath == ComputePathSE(limbBehaviour.transform.root, limbBehaviour.transform)).First();
    }

    /// <summary>
    /// Resolves a stored path to the first limb of the person whose current path equals it,
    /// throwing InvalidOperationException when none does.
    /// </summary>
    public static LimbBehaviour ComputePFromDic(PersonBehaviour pers, string path)
    {
        return pers.Limbs.Where(limb => ComputePathSE(limb.transform.root, limb.transform) == path).First();
    }
    
    public static void InvokeWithDelay(float delay, Action action)
    {
        // Init runs right after AddComponent and before the component's Start, so the coroutine
        // sees the action and delay; the helper GameObject is destroyed once the action has run.
        new GameObject("MELDETIX_DELAY").AddComponent<RegrowDelayerCaller>().Init(action, delay);
    }
    
    internal class RegrowDelayerCaller : MonoBehaviour
    {
        private Action _ActionForInvoke;
        private float _Delay;
        
        public void Init(Action actionForInvoke, float delay)
        {
            _ActionForInvoke = actionForInvoke;
            _Delay = delay;
        }

        private void Start()
        {
            StartCoroutine(Delayer());
        }

        private IEnumerator Delayer()
        {
            yield return new WaitForSeconds(_Delay);
            
            _ActionForInvoke.Invoke();
            
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// _modifiedTransforms holds transforms whose path must be rebuilt; ComputePathSE removes an
    /// entry once it has recomputed it.
    /// </summary>
    private static Dictionary<Transform, string> _cachedPaths = new();
    private static HashSet<Transform> _modifiedTransforms = new();

    public static void MarkTransformModified(Transform transform)
    {
        _modifiedTransforms.Add(transform);
        ClearCachedPath(transform);
    }

    private static void ClearCachedPath(Transform transform)
    {
        if (_cachedPaths.ContainsKey(transform))
        {
            _cachedPaths.Remove(transform);
        }
        
        foreach (Transform child in transform)
        {
            ClearCachedPath(child);
        }
    }
    
    /// <summary>
    /// The cache is keyed by end alone, so a stored path is returned whatever start is passed,
    /// until end or one of its ancestors goes through MarkTransformModified.
    /// </summary>
    public static string ComputePathSE(this Transform start, Transform end)
    {
        if (_cachedPaths.TryGetValue(end, out var cachedPath) && !_modifiedTransforms.Contains(end))
        {
            return cachedPath;
        }
        
        // Null transforms, or ones under different roots, give just end's name, or an empty string
        // when end is null; this result is not cached.
        if (start == null || end == null || start.root != end.root)
        {
            return end ? end.name : string.Empty;
        }

        var pathComponents = new Stack<string>();
        Transform current = end;

        // Names are pushed from end upward, and the loop also stops once current becomes the root,
        // whose name is never pushed. Example: root R > Body > Arm with start R pushes Arm, then
        // Body, stops at R, and the stack joins in pop order to "Body/Arm".
        while (current != null && current != start)
        {
            pathComponents.Push(current.name);
            current = current.parent;
            
            if (current == null || current.parent == null)
            {
                break;
            }
        }

        // If the walk did not reach start, as when start is a non-root transform that is not an
        // ancestor of end, only end's name is kept; start equal to end gives an empty string.
        var path = current == start ? string.Join("/", pathComponents) : end.name;
        
        _cachedPaths[end] = path;
        _modifiedTransforms.Remove(end);
        
        return path;
    }
}
