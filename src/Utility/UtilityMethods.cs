using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using MELDETIX;
using MELDETIX.LimbRegrowth.Utils;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Shared helpers: non-public members by reflection, delayed calls, destroying and sound
    /// registration.
    /// </summary>
    public static class UtilityMethods
    {
        /// <summary>
        /// Shared flag: true while no speaker is talking.
        /// </summary>
        public static bool CanSay = true;

        public static TField GetField<TOwner, TField>(TOwner owner, string name)
        {
            return (TField)ReflectionCache.GetFieldInfo(typeof(TOwner), name).GetValue(owner);
        }

        public static void SetFieldNonC<TOwner, TField>(this TOwner owner, string name, TField value)
        {
            ReflectionCache.GetFieldInfo(typeof(TOwner), name).SetValue(owner, value);
        }

        public static void InvokeMethodRef(this object obj, string name, params object[] args)
        {
            Invoke(obj, name, args);
        }

        public static T InvokeMethodRef<T>(this object obj, string name, params object[] args)
        {
            return (T)Invoke(obj, name, args);
        }

        private static object Invoke(object obj, string name, object[] args)
        {
            // The method is matched on the runtime types of the arguments.
            MethodInfo method = ReflectionCache.GetMethodInfo(obj.GetType(), name, args.Select(a => a.GetType()).ToArray());
            return method.Invoke(obj, args);
        }

        public static void Destroy(this UnityEngine.Object obj, float delay = 0f)
        {
            UnityEngine.Object.Destroy(obj, delay);
        }

        public static void DelayedInvoke(float delay, Action action)
        {
            RegrowTools.InvokeWithDelay(delay, action);
        }

        /// <summary>
        /// Runs the action on the next frame.
        /// </summary>
        public static void DelayedFrameInvoke(Action action)
        {
            MELDETIXCore.IEnumStarter.StartCoroutine(NextFrame(action));
        }

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Sets the source's volume and spatial blend and registers it with the host game's global
        /// sound handling.
        /// </summary>
        public static void AddSoundToGlobal(AudioSource source, float volume, float blend)
        {
            source.volume = volume;
            source.spatialBlend = blend;
            Global.main.AddAudioSource(source);
        }

        /// <summary>
        /// Marks a person that is being sliced.
        /// </summary>
        public class BeingSliced : MonoBehaviour
        {
        }

        /// <summary>
        /// Holds the cloth bodies of a rope decoration and whether it takes decals.
        /// </summary>
        public class RopeDecorManager : MonoBehaviour
        {
            public bool shouldbeDirty = true;
            public Rigidbody2D[] clothPieces;
        }

        /// <summary>
        /// Marks a decoration object linked to a limb.
        /// </summary>
        public class DamagableLinked : MonoBehaviour
        {
        }
    }
}
