// Stand-in for the Unity engine (UnityEngine.Object): name, instance id, Instantiate (copies the whole GameObject
// tree with its components' serialized fields; references inside the copied tree point at the copies), Destroy at
// the end of the frame, DestroyImmediate, FindObjectOfType(s). A destroyed object compares
// equal to null and is false as a bool, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { return this is Component c && (object)c.gameObject != null ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        internal static bool IsGone(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static implicit operator bool(Object exists) => !IsGone(exists);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsGone(a), bn = IsGone(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Copy(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, null, false, position, rotation);

        static Object Copy(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsGone(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                Object copy = Serialized.CopyAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            using (Engine.Deferred())
            {
                GameObject root = Serialized.CopyTree(source, map);
                root.name = source.name + "(Clone)";
                Transform t = root.transform, st = source.transform;
                if (position.HasValue)
                {
                    t.localPosition = position.Value;
                    t.localRotation = rotation.Value;
                }
                else if (worldPositionStays)
                {
                    t.localPosition = st.position;
                    t.localRotation = st.rotation;
                    t.localScale = st.lossyScale;
                }
                if (parent != null) t.SetParent(parent, worldPositionStays || position.HasValue);
            }
            return map[original];
        }

        // ---- Destroy ----

        /// <summary>Destroyed at the end of the current frame (before it, the object is still there).</summary>
        public static void Destroy(Object obj)
        {
            if (!IsGone(obj) && !Engine.pendingDestroy.Contains(obj)) Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        // ---- Find ----

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Engine.components)
            {
                if (type.IsInstanceOfType(c) && Found(c)) return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Component c in Engine.components)
            {
                if (c is T t && Found(c)) list.Add(t);
            }
            return list.ToArray();
        }

        /// <summary>Live, active components only (disabled Behaviours on active objects count, as in the engine).</summary>
        static bool Found(Component c)
        {
            return !c.destroyed && c.gameObject.activeInHierarchy;   // destroying an object marks its components too
        }
    }
}
