using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Utility
{
    /// <summary>
    /// Provides cached access to reflection metadata (fields and methods) 
    /// to avoid repeated reflection calls and improve performance.
    /// </summary>
    public static class ReflectionCache
    {
        /// <summary>
        /// Cache for storing resolved <see cref="FieldInfo"/> objects to avoid repeated reflection calls.
        /// </summary>
        static readonly ConcurrentDictionary<(Type ownerType, string fieldName), FieldInfo> FieldCache = new ConcurrentDictionary<(Type ownerType, string fieldName), FieldInfo>();

        /// <summary>
        /// Cache for storing resolved <see cref="MethodInfo"/> objects to avoid repeated reflection calls.
        /// </summary>
        static readonly ConcurrentDictionary<(Type ownerType, string name, MethodSignatureKey signature), MethodInfo> MethodCache = new ConcurrentDictionary<(Type ownerType, string name, MethodSignatureKey signature), MethodInfo>();

        /// <summary>
        /// Represents a key used to uniquely identify a method by its parameter types.
        /// </summary>
        public readonly struct MethodSignatureKey : IEquatable<MethodSignatureKey>
        {
            /// <summary>
            /// The array of parameter types representing the method's signature.
            /// </summary>
            public Type[] ParamTypes { get; }

            /// <summary>
            /// Creates a new instance of <see cref="MethodSignatureKey"/> with the specified parameter types.
            /// </summary>
            /// <param name="paramTypes">An array of parameter types.</param>
            public MethodSignatureKey(Type[] paramTypes)
            {
                // A null array becomes empty, so null and an empty array give equal keys and share
                // one cached parameterless lookup.
                ParamTypes = paramTypes ?? Array.Empty<Type>();
            }

            /// <summary>
            /// Determines whether this instance equals another <see cref="MethodSignatureKey"/>.
            /// </summary>
            /// <param name="other">The other signature key.</param>
            /// <returns>True if both keys represent the same parameter types; otherwise, false.</returns>
            public bool Equals(MethodSignatureKey other)
            {
                // Arrays are compared element by element, so a fresh array with the same types
                // still hits the cache.
                if (ParamTypes.Length != other.ParamTypes.Length)
                    return false;

                for (int i = 0; i < ParamTypes.Length; i++)
                {
                    if (ParamTypes[i] != other.ParamTypes[i])
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Determines whether this instance equals another object.
            /// </summary>
            /// <param name="obj">The object to compare with.</param>
            /// <returns>True if the object is a <see cref="MethodSignatureKey"/> with the same parameter types; otherwise, false.</returns>
            public override bool Equals(object obj) => obj is MethodSignatureKey o && Equals(o);

            /// <summary>
            /// Computes a hash code based on the parameter types.
            /// </summary>
            /// <returns>A hash code for this signature key.</returns>
            public override int GetHashCode()
            {
                // Overflow wraps instead of throwing. For one parameter whose type hashes to h,
                // the result is 17 * 31 + h = 527 + h.
                unchecked
                {
                    int hash = 17;
                    foreach (var t in ParamTypes)
                        hash = hash * 31 + (t?.GetHashCode() ?? 0);
                    return hash;
                }
            }
        }

        /// <summary>
        /// Gets a cached <see cref="FieldInfo"/> for a specified field within a type.
        /// </summary>
        /// <param name="type">The type containing the field.</param>
        /// <param name="fieldName">The name of the field to look up.</param>
        /// <returns>
        /// The <see cref="FieldInfo"/> if found; otherwise, null.
        /// </returns>
        public static FieldInfo GetFieldInfo(Type type, string fieldName)
        {
            // The key includes the type, so the same field name on different types is cached
            // separately.
            var key = (type, fieldName);
            // GetOrAdd also stores a null result, so a missing field is looked up once and then
            // returns null from the cache. Under concurrent first calls the factory may run more
            // than once, but only one value is kept.
            return FieldCache.GetOrAdd(key, tuple =>
                key.type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                       .FirstOrDefault(f => f.Name == key.fieldName)
            );
        }

        /// <summary>
        /// Gets a cached <see cref="MethodInfo"/> for a specified method within a type,
        /// matching both name and parameter signature.
        /// </summary>
        /// <param name="type">The type containing the method.</param>
        /// <param name="methodName">The name of the method to look up.</param>
        /// <param name="paramTypes">The parameter types of the method.</param>
        /// <returns>
        /// The <see cref="MethodInfo"/> if found; otherwise, null.
        /// </returns>
        public static MethodInfo GetMethodInfo(Type type, string methodName, Type[] paramTypes)
        {
            var signature = new MethodSignatureKey(paramTypes);
            var key = (type, methodName, signature);
            // Parameter types must match exactly and in order. A subtype or base type of a
            // parameter does not match.
            return MethodCache.GetOrAdd(key, tuple =>
                key.type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                        .FirstOrDefault(m => m.Name == key.methodName &&
                                             m.GetParameters().Select(p => p.ParameterType).SequenceEqual(key.signature.ParamTypes))
            );
        }
    }
}
