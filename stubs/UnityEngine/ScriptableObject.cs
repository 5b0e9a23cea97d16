// Stand-in for the Unity engine (UnityEngine.ScriptableObject, UnityEngine.TextAsset): data assets.
// CreateInstance gives the serialized fields their defaults and sends Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) => Create(type, null);
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Create(typeof(T), null);

        /// <summary>fill sets the fields (from JSON) before Awake/OnEnable.</summary>
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> fill)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialized.FillDefaults(so);
            if (fill != null) fill(so);
            Messages m = Messages.Of(type);
            Engine.Send(so, m.Awake);
            Engine.Send(so, m.OnEnable);
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }
}
