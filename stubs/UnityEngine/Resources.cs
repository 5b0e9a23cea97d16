// Stand-in for the Unity engine (UnityEngine.Resources, AsyncOperation, ResourceRequest).
// Load(path): an asset registered under path (Register: prefab roots from Engine.Prefab, audio clips ...) first;
// else <AppContext.BaseDirectory>/Resources/<path>.txt as a TextAsset, or <path>.json read into a new
// ScriptableObject of the asked type (see Serialized.cs). A loaded asset is kept: loading again gives the same one
// (until Engine.Reset). LoadAsync gives a ResourceRequest done at the end of the frame (seen done the next frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> step;   // run at the end of each frame until it returns true
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object r) && type.IsInstanceOfType(r)) return r;
            if (loaded.TryGetValue(path, out Object l) && type.IsInstanceOfType(l)) return l;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            Object asset;
            if (type.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
            {
                asset = new TextAsset(File.ReadAllText(file + ".txt"));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && File.Exists(file + ".json"))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".json"), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    JsonElement root = doc.RootElement;
                    // named before Awake sees it, and again after, in case the JSON set a name of its own
                    asset = ScriptableObject.Create(type, so => { so.name = name; Serialized.Populate(so, root); });
                }
            }
            else return null;
            asset.name = name;
            loaded[path] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            ResourceRequest request = new ResourceRequest { asset = Load(path) };
            Engine.operations.Add(request);
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            Engine.operations.Add(op);
            return op;
        }

        internal static void Clear() { loaded.Clear(); }
    }
}
