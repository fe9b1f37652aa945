// Stand-in of Unity's GameObject for running the mod library without Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfField = true;

        /// <summary>
        /// A plain field with no range check, whereas Unity reports an error for a layer outside
        /// 0..31.
        /// </summary>
        public int layer;
        public string tag = "Untagged";
        public bool isStatic;

        public Transform transform { get; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            this.components.Add(transform);
            all.Add(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfField = value;
            if (wasActive != activeInHierarchy)
                PropagateActive(activeInHierarchy);
        }

        /// <summary>
        /// Tells every component under this object that it became active or inactive, parents
        /// first; children switched off themselves are left as they are.
        /// </summary>
        internal void PropagateActive(bool nowActive)
        {
            foreach (Component component in components.ToArray())
            {
                if (nowActive)
                    component.OnActivated();
                else
                    component.OnDeactivated();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    child.gameObject.PropagateActive(nowActive);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
                component.OnActivated();
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
            component.OnRemoved();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>
        /// This object's components and its descendants'; inactive objects are passed over
        /// unless includeInactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(found, includeInactive);
        }

        /// <summary>
        /// Checks every ancestor whether active or not, whereas Unity's overload without
        /// includeInactive passes over inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.gameObject.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return default;
        }

        /// <summary>
        /// Only compares strings, whereas Unity reports an error when the tag is not defined in its
        /// tag manager. Likewise, the tag field above takes any string.
        /// </summary>
        public bool CompareTag(string tagName) => tag == tagName;

        /// <summary>
        /// Calls the named method, public or not, on every MonoBehaviour of this active object.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!behaviour)
                        continue;
                    MethodInfo method = MonoBehaviour.FindMessage(behaviour.GetType(), methodName, value);
                    if (method == null)
                        continue;
                    received = true;
                    behaviour.CallMessage(method, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component component in components.ToArray().Reverse())
            {
                if (component is Transform)
                    continue;
                if (wasActive)
                    component.OnDeactivated();
                RemoveComponent(component);
            }
            transform.parent?.children.Remove(transform);
            transform.destroyed = true;
            all.Remove(this);
            destroyed = true;
        }
    }
}
