// Stand-in of Unity's Component and Behaviour for running the mod library without Unity.
using System;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        /// <summary>
        /// Any string is taken as a tag here, whether setting or comparing. Unity accepts only tags
        /// defined in the project and gives an error for any other.
        /// </summary>
        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tagName) => gameObject.tag == tagName;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            gameObject.RemoveComponent(this);
        }

        /// <summary>
        /// Runs when the component joins an active object or its object becomes active.
        /// </summary>
        internal virtual void OnActivated()
        {
        }

        internal virtual void OnDeactivated()
        {
        }

        internal virtual void OnRemoved()
        {
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value)
                    return;
                enabledField = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;

        internal virtual void OnEnabledChanged()
        {
        }
    }
}
