// Stand-in for the Unity engine (UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode).
// A scene is built by the builder the player registered under its name (SceneManager.RegisterBuilder); the
// objects it creates get Awake/OnEnable once it is done. Objects belong to the scene being built, otherwise to
// the active scene (the first scene loaded, or the last loaded Single). A scene is listed (GetSceneByName finds
// it) from the moment its load is asked for. LoadScene builds at once outside a frame, else at the frame's end;
// LoadSceneAsync reaches progress 0.9 at the end of the frame, then builds at a frame's end once
// allowSceneActivation is true. Unloading destroys the scene's objects. Prints `scene loaded: X` / `scene unloaded: X`.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string name;
        internal bool loaded, unloading;
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Stack<SceneData> building = new Stack<SceneData>();
        static SceneData active;

        internal static SceneData Current => building.Count > 0 ? building.Peek() : active;

        /// <summary>build creates the scene's objects (and sets their serialized fields).</summary>
        public static void RegisterBuilder(string sceneName, Action build) { builders[sceneName] = build; }

        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);

        /// <summary>A loaded (or loading) scene; an invalid Scene (name null) if there is none.</summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in scenes)
            {
                if (s.name == name) return new Scene(s);
            }
            return default(Scene);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneData s = Begin(sceneName);
            if (s == null) return;
            if (!Engine.inFrame) Build(s, mode);
            else Engine.operations.Add(new AsyncOperation { step = () => { Build(s, mode); return true; } });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneData s = Begin(sceneName);
            if (s == null) return null;
            AsyncOperation op = new AsyncOperation();
            op.step = () =>
            {
                if (op.progress < 0.9f) { op.progress = 0.9f; return false; }
                if (!op.allowSceneActivation) return false;
                Build(s, mode);
                return true;
            };
            Engine.operations.Add(op);
            return op;
        }

        /// <summary>null if the scene is not loaded, is already unloading, or is the only one loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData s = scenes.Find(x => x.name == sceneName && x.loaded);
            if (s == null || s.unloading || scenes.FindAll(x => x.loaded).Count <= 1) return null;
            s.unloading = true;
            AsyncOperation op = new AsyncOperation { step = () => { Unload(s); return true; } };
            Engine.operations.Add(op);
            return op;
        }

        static SceneData Begin(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            SceneData s = new SceneData { name = sceneName };
            scenes.Add(s);
            return s;
        }

        static void Build(SceneData s, LoadSceneMode mode)
        {
            if (!scenes.Contains(s)) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.ToArray())
                {
                    if (other != s && other.loaded) Unload(other);
                }
            }
            if (active == null || mode == LoadSceneMode.Single) active = s;
            building.Push(s);
            try
            {
                using (Engine.Deferred()) builders[s.name]();
            }
            finally { building.Pop(); }
            s.loaded = true;
            Engine.Print("scene loaded: " + s.name);
        }

        static void Unload(SceneData s)
        {
            foreach (GameObject g in Engine.objects.ToArray())
            {
                if (g.sceneData == s && !g.destroyed && g.transform.parent == null) Engine.DestroyNow(g);
            }
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.Find(x => x.loaded);
            Engine.Print("scene unloaded: " + s.name);
        }

        internal static void Clear()
        {
            scenes.Clear();
            building.Clear();
            active = null;
        }
    }
}
