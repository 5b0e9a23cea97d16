// Stand-in for the Unity engine (UnityEngine.GameObject): name, tag, layer, active self / in hierarchy (SetActive sends
// OnEnable/OnDisable down the hierarchy), components, Find by name or path, SendMessage. A new GameObject belongs to
// the scene being built or loaded, otherwise to the active scene; inside Engine.Prefab it is an asset.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform tr;
        bool selfActive = true;
        internal bool isAsset, pending, destroying;
        internal SceneData sceneData;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        /// <summary>typeof(RectTransform) among the types gives a RectTransform as the transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.assetDepth > 0;
            tr = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            tr.Attach(this);
            this.components.Add(tr);
            if (!isAsset)
            {
                sceneData = SceneManager.Current;
                Engine.Created(this);
            }
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public GameObject gameObject => this;
        public Transform transform => tr;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tr.parent is null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.RefreshTree(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal void SetScene(SceneData s)
        {
            sceneData = s;
            foreach (Transform t in tr.children) t.gameObject.SetScene(s);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components named by [RequireComponent] first. Awake/OnEnable at once if the object is
        /// live (not while a scene builder or Instantiate is still filling it).</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            }
            Component c = AddRaw(componentType);
            Engine.Refresh(this);
            return c;
        }

        /// <summary>Creates and attaches the component with its serialized defaults, no messages.</summary>
        internal Component AddRaw(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            Serialized.FillDefaults(c);
            components.Add(c);
            if (!isAsset) Engine.components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        // ---- Find, SendMessage ----

        /// <summary>An active object by name, or by path "A/B" (a leading "/" means A is a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject g in Engine.objects)
            {
                if (g.destroyed || g.pending || !g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                Transform t = g.tr;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && name.StartsWith("/") && t.parent != null) match = false;
                if (match) return g;
            }
            return null;
        }

        /// <summary>Calls methodName (with value, or with no parameter) on every component of an active object.</summary>
        public void SendMessage(string methodName, object value)
        {
            if (destroyed || !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                foreach ((MethodInfo m, Type p) in Messages.Named(c.GetType(), methodName))
                {
                    if (p == null) { Engine.Send(c, m); break; }
                    if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
                    {
                        Engine.Send(c, m, value);
                        break;
                    }
                }
            }
        }
    }
}
