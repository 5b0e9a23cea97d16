// Stand-in for the InkPainter asset (Es.InkPainter.InkCanvas, Brush; Es.InkPainter.Effective.TextureMorphing),
// as the game's blood-paint code calls it. Plain: nothing is drawn. InkCanvas raises
// OnInitializedAfter with itself at its Start; Paint returns true and counts the paint (PaintCount); the
// Get*Texture calls return blank placeholder textures, one set per material name; TextureMorphing.Lerp does nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Es.InkPainter
{
    /// <summary>
    /// Imitates the InkPainter brush and canvas: unlike the asset, which draws into its paint
    /// render textures, Paint here only counts calls, and the texture getters lazily cache one set
    /// of 4x4 blanks per material name.
    /// </summary>
    [Serializable]
    public class Brush
    {
        [SerializeField] private Color color = Color.white;
        [SerializeField] private float scale = 0.1f;

        public Color Color { get { return color; } set { color = value; } }
        public float Scale { get { return scale; } set { scale = value; } }
    }

    public class InkCanvas : MonoBehaviour
    {
        public delegate void CanvasEvent(InkCanvas canvas);

        public event CanvasEvent OnInitializedAfter;

        public int PaintCount { get; private set; }

        private sealed class Textures
        {
            public Texture main, normal, height;
            public RenderTexture paintMain, paintNormal, paintHeight;
        }

        private readonly Dictionary<string, Textures> textures = new Dictionary<string, Textures>();

        private void Start()
        {
            if (OnInitializedAfter != null) OnInitializedAfter(this);
        }

        public bool Paint(Brush brush, Vector3 worldPos)
        {
            PaintCount++;
            return true;
        }

        private Textures For(string materialName)
        {
            // A null name shares the set kept under the empty string.
            string key = materialName ?? string.Empty;
            Textures t;
            if (!textures.TryGetValue(key, out t))
            {
                t = new Textures
                {
                    main = new Texture2D(4, 4, TextureFormat.RGB24, false),
                    normal = new Texture2D(4, 4, TextureFormat.RGB24, false),
                    height = new Texture2D(4, 4, TextureFormat.RGB24, false),
                    paintMain = new RenderTexture(4, 4, 0),
                    paintNormal = new RenderTexture(4, 4, 0),
                    paintHeight = new RenderTexture(4, 4, 0),
                };
                textures[key] = t;
            }
            return t;
        }

        public Texture GetMainTexture(string materialName) { return For(materialName).main; }
        public RenderTexture GetPaintMainTexture(string materialName) { return For(materialName).paintMain; }
        public Texture GetNormalTexture(string materialName) { return For(materialName).normal; }
        public RenderTexture GetPaintNormalTexture(string materialName) { return For(materialName).paintNormal; }
        public Texture GetHeightTexture(string materialName) { return For(materialName).height; }
        public RenderTexture GetPaintHeightTexture(string materialName) { return For(materialName).paintHeight; }
    }
}

namespace Es.InkPainter.Effective
{
    public static class TextureMorphing
    {
        public static void Lerp(Texture src, RenderTexture dst, float lerpCoef)
        {
        }
    }
}
