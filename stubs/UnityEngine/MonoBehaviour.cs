// Stand-in of Unity's MonoBehaviour for running the mod library without Unity: messages by name, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private bool awoken;
        private bool enableCalled;
        internal bool started;

        /// <summary>
        /// The message method of that name with that many parameters, found on the type or its
        /// base types, public or not; the most derived one wins.
        /// </summary>
        internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            if (messages.TryGetValue((type, name, parameterCount), out MethodInfo found))
                return found;
            for (Type current = type; current != null && current != typeof(MonoBehaviour) && found == null; current = current.BaseType)
            {
                found = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            }
            messages[(type, name, parameterCount)] = found;
            return found;
        }

        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            MethodInfo withValue = FindMessage(type, name, 1);
            if (withValue != null && (value == null || withValue.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                return withValue;
            return FindMessage(type, name, 0);
        }

        /// <summary>
        /// Calls a message as Unity does: an exception inside it is logged, not thrown.
        /// </summary>
        internal void CallMessage(MethodInfo method, object[] args = null)
        {
            try
            {
                object result = method.Invoke(this, args);
                // Only Start's returned enumerator is run as a coroutine here. Unity also runs
                // other messages that return IEnumerator, such as the collision ones, as
                // coroutines, but here their enumerator is dropped.
                if (result is IEnumerator routine && method.Name == "Start")
                    StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal void CallMessage(string name)
        {
            MethodInfo method = FindMessage(GetType(), name, 0);
            if (method != null)
                CallMessage(method);
        }

        internal override void OnActivated()
        {
            if (!awoken)
            {
                awoken = true;
                live.Add(this);
                CallMessage("Awake");
            }
            if (enabled && !enableCalled && !destroyed)
            {
                enableCalled = true;
                CallMessage("OnEnable");
            }
        }

        internal override void OnDeactivated()
        {
            Frames.StopCoroutines(this);
            if (enableCalled)
            {
                enableCalled = false;
                CallMessage("OnDisable");
            }
        }

        internal override void OnEnabledChanged()
        {
            if (!awoken || !gameObject.activeInHierarchy)
                return;
            if (enabled)
                OnActivated();
            else if (enableCalled)
            {
                enableCalled = false;
                CallMessage("OnDisable");
            }
        }

        internal override void OnRemoved()
        {
            if (enableCalled)
            {
                enableCalled = false;
                CallMessage("OnDisable");
            }
            Frames.StopCoroutines(this);
            if (awoken)
                CallMessage("OnDestroy");
            live.Remove(this);
            base.OnRemoved();
        }

        /// <summary>
        /// Runs the routine at once up to its first yield; it goes on in the frames after.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Frames.AddCoroutine(coroutine);
            return coroutine;
        }
    }
}
