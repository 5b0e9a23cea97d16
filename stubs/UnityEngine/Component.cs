// Stand-in for the Unity engine (UnityEngine.Component, UnityEngine.Behaviour): a component's object, transform and
// sibling lookups; Behaviour.enabled sends OnEnable/OnDisable while the object is active.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject go;
        internal bool awoken, onEnabled, started;
        internal readonly Messages messages;

        public Component() { messages = Messages.Of(GetType()); }

        internal void Attach(GameObject g) { go = g; }
        internal virtual bool EnabledFlag => true;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        internal override bool EnabledFlag => isEnabled;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if ((object)gameObject != null) Engine.Refresh(gameObject);
            }
        }
    }
}
