// Stand-in for the Unity engine (UnityEngine.ScriptableObject, UnityEngine.TextAsset): data assets.
// A ScriptableObject (loaded from JSON by Resources, or copied by Instantiate) gets its serialized fields' defaults,
// then the loaded or copied values, then Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>fill sets the fields (from JSON, or from the original) before Awake/OnEnable.</summary>
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialized.FillDefaults(so);
            fill(so);
            Messages m = Messages.Of(type);
            Engine.Send(so, m.Awake);
            Engine.Send(so, m.OnEnable);
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
