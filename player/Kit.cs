// The player's scene-building kit: what the engine's editor and scene files do for a real build.
// Scene builders create GameObjects, add the game's components and set their serialized fields
// through reflection (as the engine does when it loads scene data), and make blank UI pieces,
// silent audio clips and plain animator controllers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;

public static class Kit
{
    /// <summary>A GameObject with a plain Transform, under parent if given.</summary>
    public static GameObject Obj(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A GameObject with a RectTransform (a UI element), under parent if given.</summary>
    public static GameObject UI(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>AddComponent, then the serialized fields by name.</summary>
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        foreach (var (field, value) in fields) Set(c, field, value);
        return c;
    }

    /// <summary>
    /// Sets a field (public or private, declared on the type or any base class) or a settable
    /// property, converting numbers, enum names and lists to the field's type.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, flags);
            if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
            PropertyInfo p = t.GetProperty(field, flags);
            if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value)) return value;
        if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
        if (type.IsArray && value is IList list)
        {
            Array a = Array.CreateInstance(type.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; i++) a.SetValue(Convert(list[i], type.GetElementType()), i);
            return a;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is IList items)
        {
            var l = (IList)Activator.CreateInstance(type);
            foreach (object item in items) l.Add(Convert(item, type.GetGenericArguments()[0]));
            return l;
        }
        if (value is IConvertible) return System.Convert.ChangeType(value, type);
        return value;
    }

    // ---- small UI pieces --------------------------------------------------------------

    /// <summary>The orthographic UI camera, 100 px a unit over the 640x1136 screen.</summary>
    public static Camera UICamera()
    {
        var go = Obj("UICamera");
        go.transform.localPosition = new Vector3(0f, 0f, -10f);
        var camera = go.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 5.68f;                     // 1136 px / 2 at 100 px per unit
        return camera;
    }

    /// <summary>A screen-space Canvas with a CanvasScaler (a UI root).</summary>
    public static Canvas Canvas(string name, Transform parent = null)
    {
        var go = UI(name, parent);
        var canvas = go.AddComponent<Canvas>();
        go.AddComponent<CanvasScaler>();
        return canvas;
    }

    /// <summary>A blank UI Image (placeholder art).</summary>
    public static Image Image(string name, Transform parent)
    {
        return UI(name, parent).AddComponent<Image>();
    }

    /// <summary>A UI Text.</summary>
    public static Text Text(string name, Transform parent, string text = "")
    {
        var t = UI(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>A LocalizeText on text's object showing label of the shipped MsgSystem.</summary>
    public static LocalizeText Localize(Text text, MsgSystem.Label label)
    {
        return Add<LocalizeText>(text.gameObject,
            ("messageData", Resources.Load<MsgSystem>("ScriptableObjects/MsgSystem")), ("labelName", label.ToString()));
    }

    /// <summary>The dark Filter laid behind windows: a blank Image of the given alpha, hidden at first.</summary>
    public static Filter Filter(Transform parent, float alpha)
    {
        var image = Image("Filter", parent);
        image.color = new Color(0f, 0f, 0f, alpha);
        var filter = image.gameObject.AddComponent<Filter>();
        image.gameObject.SetActive(false);
        return filter;
    }

    /// <summary>A UI Button on a blank Image; a label Text child named "Label" when label is given.</summary>
    public static Button Button(string name, Transform parent, string label = null)
    {
        var go = UI(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        if (label != null) Text("Label", go.transform, label);
        return b;
    }

    /// <summary>A UI Toggle on a blank Image.</summary>
    public static Toggle Toggle(string name, Transform parent, bool isOn = false)
    {
        var go = UI(name, parent);
        go.AddComponent<Image>();
        var t = go.AddComponent<Toggle>();
        t.isOn = isOn;
        return t;
    }

    /// <summary>An Animator on go running controller.</summary>
    public static Animator Animator(GameObject go, RuntimeAnimatorController controller)
    {
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        return animator;
    }

    /// <summary>
    /// The window controller the game's popups and windows share, int parameter State (0 hide,
    /// 1 in, 2 out): Hide (default) -> In when State is 1 -> Idle at exit time -> Out when State
    /// is 2 -> Closed at exit time (-> In again when State is 1). A close before the window has
    /// begun to open goes Hide -> Out. In, Idle and Out each carry a CommonAnimationState whose
    /// state field names the state, so the end of Out reaches the window (which then hides itself).
    /// </summary>
    public static RuntimeAnimatorController WindowController(float inTime = 0.25f, float outTime = 0.25f)
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("State", AnimatorControllerParameterType.Int);
        c.AddState("Hide", 1f, true);
        c.AddState("In", inTime, false, State(QuavoNor.AnimationState.In));
        c.AddState("Idle", 1f, true, State(QuavoNor.AnimationState.Idle));
        c.AddState("Out", outTime, false, State(QuavoNor.AnimationState.Out));
        c.AddState("Closed", 1f, true);
        c.AddTransition("Hide", "In", false, AnimatorCondition.Int("State", 1));
        c.AddTransition("Hide", "Out", false, AnimatorCondition.Int("State", 2));
        c.AddTransition("In", "Idle", true);
        c.AddTransition("Idle", "Out", false, AnimatorCondition.Int("State", 2));
        c.AddTransition("Out", "Closed", true);
        c.AddTransition("Closed", "In", false, AnimatorCondition.Int("State", 1));
        return c;
    }

    /// <summary>A CommonAnimationState behaviour for the given state.</summary>
    public static CommonAnimationState State(QuavoNor.AnimationState state)
    {
        var s = new CommonAnimationState();
        s.state = state;
        return s;
    }
}
