// Stand-in for the Unity engine (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text, Selectable,
// Button, Toggle, Slider, CanvasScaler, Mask): nothing is drawn; these hold what the game sets. Setting
// Toggle.isOn or Slider.value (and its range) to a new value invokes onValueChanged, as the engine does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        /// <summary>Never null: without one set, a default material of its own.</summary>
        public virtual Material material
        {
            // Each Graphic with no material set builds and keeps a material instance of its own,
            // so no two graphics return the same default, unlike Unity, where they all share one
            // default canvas material.
            get { if (m_Material == null) m_Material = new Material { name = "Default UI Material" }; return m_Material; }
            set { m_Material = value; }
        }

        /// <summary>
        /// Gives null when the object's transform is a plain Transform; in Unity a Graphic requires
        /// a RectTransform, so this is never missing there.
        /// </summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Math.Clamp(value, 0f, 1f); } }
    }

    public class RawImage : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get; set; } = 14;
    }

    public class Mask : UIBehaviour { }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A new value invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }

        /// <summary>Clamped to [minValue, maxValue] (rounded if wholeNumbers); a new value invokes onValueChanged.</summary>
        public virtual float value { get { return m_Value; } set { Set(value); } }

        private void Set(float v)
        {
            if (v < m_MinValue) v = m_MinValue;
            else if (v > m_MaxValue) v = m_MaxValue;
            if (m_WholeNumbers) v = (float)Math.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// The stub has only two of Unity's three scale modes and two of its three match modes, and
        /// nothing is scaled here, so these settings are only stored.
        /// </summary>
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand }

        public ScaleMode uiScaleMode { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
}
