// Stand-in for the Unity engine (the engine's player loop, which has no public class in Unity): the hooks the
// player and tests drive (Frame, Reset, Prefab, Print), the registry of live objects, and the message calls
// (Awake, OnEnable, Start, Update ... sent by name through reflection, as the engine does).
// Frame order: Start for components not started yet -> fixed steps of 0.02 s (FixedUpdate, Physics.Simulate) ->
// Update -> coroutines -> Tick -> LateUpdate -> OnGUI, GUI.EndPass -> WaitForEndOfFrame coroutines ->
// pending Destroy -> Input.EndFrame -> async scene/resource operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Every line the player prints goes through Print, which hands it to Output.</summary>
        public static Action<string> Output = Console.WriteLine;
        public static event Action Resetting;
        /// <summary>Raised once per frame after Update and the coroutines, before LateUpdate.</summary>
        public static event Action Tick;
        /// <summary>Set by Application.Quit.</summary>
        public static bool HasQuit;

        internal static readonly List<GameObject> objects = new List<GameObject>();     // live GameObjects, creation order
        internal static readonly List<Component> components = new List<Component>();   // their components except Transforms
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static int assetDepth;
        static int deferDepth;
        static List<GameObject> deferred = new List<GameObject>();
        internal static bool inFrame;

        public static void Print(string line)
        {
            if (Output != null) Output(line);
        }

        /// <summary>Runs build in asset mode: every GameObject created inside is an asset (no scene, no lifecycle
        /// messages, not found by Find*). Returns the root; Instantiate copies it into the live world.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            assetDepth++;
            try { return build(); }
            finally { assetDepth--; }
        }

        /// <summary>One frame at 60 per second.</summary>
        public static void Frame()
        {
            inFrame = true;
            try
            {
                Time.BeginFrame();
                Component[] all = components.ToArray();
                foreach (Component c in all)
                {
                    if (!c.started && Runs(c)) { c.started = true; Send(c, c.messages.Start); }
                }
                // Only this pass starts components, so the ones started by now are all the passes below can reach
                // (components added later in the frame wait for the next frame's Start).
                Component[] started = Array.FindAll(all, c => c.started);
                Time.fixedAccumulator += Time.deltaTime;
                while (Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    Time.fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedNow += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        Pass(started, m => m.FixedUpdate);
                        Physics.Simulate(Time.fixedDeltaTime);
                    }
                    finally { Time.inFixed = false; }
                }
                Pass(started, m => m.Update);
                Coroutines.Run(false);
                try { if (Tick != null) Tick(); }
                catch (Exception e) { Debug.LogException(e); }
                Pass(started, m => m.LateUpdate);
                Pass(started, m => m.OnGUI);
                GUI.EndPass();
                Coroutines.Run(true);
                FlushDestroy();
                Input.EndFrame();
                foreach (AsyncOperation op in operations.ToArray())
                {
                    if (op.step == null || op.step()) { op.isDone = true; op.progress = 1f; operations.Remove(op); }
                }
                objects.RemoveAll(g => g.destroyed);
                components.RemoveAll(c => c.destroyed);
            }
            finally { inFrame = false; }
        }

        /// <summary>Destroys every object (those of no scene too), forgets loaded scenes, resets Time and
        /// raises Resetting. Registered scene builders and Resources registrations stay.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            }
            objects.Clear();
            components.Clear();
            pendingDestroy.Clear();
            operations.Clear();
            deferred.Clear();
            deferDepth = 0;
            Coroutines.Clear();
            SceneManager.Clear();
            Resources.Clear();
            Time.Clear();
            QualitySettings.Clear();
            HasQuit = false;
            if (Resetting != null) Resetting();
        }

        // ---- lifecycle ----

        /// <summary>Objects created inside are given Awake/OnEnable only when the outermost block ends.</summary>
        internal static IDisposable Deferred()
        {
            deferDepth++;
            return new EndDefer();
        }

        sealed class EndDefer : IDisposable
        {
            bool done;
            public void Dispose()
            {
                if (done) return;
                done = true;
                if (--deferDepth > 0) return;
                List<GameObject> list = deferred;
                deferred = new List<GameObject>();
                foreach (GameObject g in list) g.pending = false;
                foreach (GameObject g in list) Refresh(g);
            }
        }

        internal static void Created(GameObject g)
        {
            objects.Add(g);
            if (deferDepth > 0) { g.pending = true; deferred.Add(g); }
        }

        internal static bool IsLive(GameObject g)
        {
            return !g.destroyed && !g.destroying && !g.isAsset && !g.pending && g.activeInHierarchy;
        }

        /// <summary>A component that gets per-frame messages: awake, on a live object, enabled.</summary>
        static bool Runs(Component c)
        {
            return !c.destroyed && c.awoken && c.onEnabled && IsLive(c.gameObject);
        }

        static void Pass(Component[] started, Func<Messages, MethodInfo> pick)
        {
            foreach (Component c in started)
            {
                MethodInfo m = pick(c.messages);
                if (m != null && Runs(c)) Send(c, m);
            }
        }

        /// <summary>Brings the components of g in line with its state: Awake once live, OnEnable/OnDisable as
        /// (live and enabled) changes; coroutines stop when the object leaves the live hierarchy.</summary>
        internal static void Refresh(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (c.destroyed) continue;
                bool live = IsLive(g);
                if (live && !c.awoken)
                {
                    c.awoken = true;
                    Send(c, c.messages.Awake);
                    live = IsLive(g);
                }
                bool want = live && c.EnabledFlag && !c.destroyed;
                if (want && !c.onEnabled) { c.onEnabled = true; Send(c, c.messages.OnEnable); }
                else if (!want && c.onEnabled) { c.onEnabled = false; Send(c, c.messages.OnDisable); }
                if (!live && c is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
        }

        internal static void RefreshTree(GameObject g)
        {
            Refresh(g);
            foreach (Transform t in g.transform.children.ToArray()) RefreshTree(t.gameObject);
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsGone(o)) return;
            if (o is Transform) { Debug.LogError("Can't destroy Transform component of '" + o.name + "'."); return; }
            if (o is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all) g.destroying = true;
                foreach (GameObject g in all) Refresh(g);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed) Send(c, c.messages.OnDestroy);
                    }
                }
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                GameObject g = c.gameObject;
                c.destroyed = true;
                if (c.onEnabled) { c.onEnabled = false; Send(c, c.messages.OnDisable); }
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                if (c.awoken) Send(c, c.messages.OnDestroy);
                if (g != null) g.components.Remove(c);
            }
            else
            {
                if (o is ScriptableObject)
                {
                    Messages m = Messages.Of(o.GetType());
                    Send(o, m.OnDisable);
                    Send(o, m.OnDestroy);
                }
                o.destroyed = true;
            }
        }

        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.children) Collect(t.gameObject, all);
        }

        // ---- messages ----

        /// <summary>Calls a message method; an exception is printed as the engine logs it and the frame goes on.
        /// A message returning IEnumerator (IEnumerator Start) runs as a coroutine.</summary>
        internal static void Send(object target, MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }

    /// <summary>The message methods a type declares (public or private, inherited too), looked up once per type.</summary>
    internal sealed class Messages
    {
        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), (MethodInfo, Type)[]> named = new Dictionary<(Type, string), (MethodInfo, Type)[]>();

        internal static Messages Of(Type t)
        {
            if (cache.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                FixedUpdate = Find(t, "FixedUpdate"), Update = Find(t, "Update"), LateUpdate = Find(t, "LateUpdate"),
                OnGUI = Find(t, "OnGUI"), OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
            };
            cache[t] = m;
            return m;
        }

        internal static MethodInfo Find(Type t, string name)
        {
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                MethodInfo m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>Methods named name with no parameter (type null) or one (its type), most derived first (for
        /// SendMessage).</summary>
        internal static (MethodInfo method, Type parameter)[] Named(Type t, string name)
        {
            if (named.TryGetValue((t, name), out (MethodInfo, Type)[] found)) return found;
            List<(MethodInfo, Type)> list = new List<(MethodInfo, Type)>();
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length <= 1) list.Add((m, ps.Length == 0 ? null : ps[0].ParameterType));
                }
            }
            found = list.ToArray();
            named[(t, name)] = found;
            return found;
        }
    }
}
