/*
 * Wraps UnityEngine.AssetBundle through reflection, so calling code passes bundles around as plain
 * objects. The static constructor resolves the type and its LoadFromFile, LoadAsset and Unload
 * methods once. After that, LoadFromFile opens a bundle, LoadFromAB pulls a typed asset out of it,
 * and UnloadAB releases it. DllAcitvator separately loads an assembly from a file's raw bytes.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Utility
{
    public static class ABloader
    {
        private static Type _ABType;
        private static MethodInfo _loadFromFile;
        private static MethodInfo _loadFromBundle;
        private static MethodInfo _unloadBundle;

        static ABloader()
        {
            _ABType = Type.GetType("UnityEngine.AssetBundle, UnityEngine.AssetBundleModule");
            _loadFromFile = _ABType.GetMethod("LoadFromFile", new Type[] { typeof(string) });
            _loadFromBundle = _ABType.GetMethod("LoadAsset", new Type[] { typeof(string), typeof(Type) });
            _unloadBundle = _ABType.GetMethod("Unload");
        }

        public static T LoadFromAB<T>(object AB, string name)
        {
            // LoadAsset is asked for the asset by name and type T, and its result is cast to T.
            return (T)_loadFromBundle.Invoke(AB, new object[] { name, typeof(T) });
        }

        public static object LoadFromFile(string path)
        {
            return _loadFromFile.Invoke(null, new object[] { path });
        }

        public static void UnloadAB(object AB)
        {
            // Passing false to Unload releases the bundle but keeps assets already loaded from it
            // alive.
            _unloadBundle.Invoke(AB, new object[] { false });
        }

        public static Assembly DllAcitvator(string path)
        {
            return Assembly.Load(File.ReadAllBytes(path));
        }
    }
}
