// Stand-in for the Unity engine (UnityEngine.Component, UnityEngine.Behaviour): a component's object, transform and
// sibling lookup, tag test; Behaviour.enabled sends OnEnable/OnDisable while the object is active.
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

        public bool CompareTag(string tag) => go.CompareTag(tag);
        public T GetComponent<T>() => go.GetComponent<T>();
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
