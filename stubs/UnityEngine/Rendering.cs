// Stand-in for the Unity engine (UnityEngine rendering: Renderer, MeshRenderer, LineRenderer, Material, Texture,
// Texture2D, TextureFormat, RenderTexture, Sprite, Mesh, MeshFilter, ParticleSystem, Graphics).
// Nothing is drawn: these hold the values the game sets. Renderer.material/materials give the renderer its own
// copies of the shared materials on first use, as the engine does. Texture2D.ReadPixels reads a blank (black)
// screen; EncodeToPNG writes a real PNG of the texture's pixels. A ParticleSystem is alive for main.duration
// seconds after Play (until it is disabled if main.loop) and plays when enabled if main.playOnAwake.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Material : Object
    {
        // Replaced, never changed in place, so a shallow copy of a Material never shares later changes.
        private Dictionary<string, object> props = new Dictionary<string, object>();

        public Material() { }
        public Material(Material source) { name = source.name; props = source.props; }

        public Color color
        {
            get { object v; return props.TryGetValue("_Color", out v) ? (Color)v : Color.white; }
            set { SetColor("_Color", value); }
        }

        public void SetFloat(string name, float value) { Put(name, value); }
        public void SetColor(string name, Color value) { Put(name, value); }
        public void SetTexture(string name, Texture value) { Put(name, value); }

        private void Put(string key, object value)
        {
            var d = new Dictionary<string, object>(props);
            d[key] = value;
            props = d;
        }
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        [NonSerialized] private bool own;   // true once this renderer has its own copies

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { shared = new Material[] { value }; own = false; }
        }

        public Material material
        {
            get { MakeOwn(); return shared.Length > 0 ? shared[0] : null; }
            set { shared = new Material[] { value }; own = true; }
        }

        public Material[] materials
        {
            get { MakeOwn(); return (Material[])shared.Clone(); }
            set { shared = (Material[])value.Clone(); own = true; }
        }

        private void MakeOwn()
        {
            if (own) return;
            own = true;
            shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get { return points.Length; }
            set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(points.Length, p.Length)); points = p; }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }

        public void SetPositions(Vector3[] positions) { Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }
    }

    public sealed class Mesh : Object
    {
        private Vector2[] uvs = new Vector2[0];

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m;

        public Mesh mesh
        {
            get { if (m == null) m = new Mesh(); return m; }
            set { m = value; }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public sealed class Texture2D : Texture
    {
        private readonly int channels;
        private readonly byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The mipChain argument is ignored here, so only one level of pixels is ever held, whereas
        /// Unity allocates mipmap levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            channels = textureFormat == TextureFormat.RGB24 ? 3 : 4;
            pixels = new byte[width * height * channels];
        }

        /// <summary>Copies the screen rect to (destX, destY); the screen here is blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(destY, 0); y < destY + h && y < height; y++)
                for (int x = Math.Max(destX, 0); x < destX + w && x < width; x++)
                {
                    int i = (y * width + x) * channels;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;
                    if (channels == 4) pixels[i + 3] = 255;
                }
        }

        /// <summary>
        /// Empty in this stub, since pixels live only in the byte array; in Unity, Apply uploads
        /// the texture's changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            var ihdr = new byte[13];
            PutInt(ihdr, 0, width);
            PutInt(ihdr, 4, height);
            ihdr[8] = 8;                                  // bit depth
            ihdr[9] = (byte)(channels == 3 ? 2 : 6);      // colour type: RGB or RGBA
            Chunk(png, "IHDR", ihdr);

            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                int row = width * channels;
                for (int y = height - 1; y >= 0; y--)     // texture rows go bottom-up, PNG rows top-down
                {
                    z.WriteByte(0);                       // filter: none
                    z.Write(pixels, y * row, row);
                }
            }
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void PutInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            PutInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        private static uint[] crcTable;

        private static uint Crc(uint crc, byte[] b, int start, int count)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here, unlike Unity, where it sets the bits of the render
        /// texture's depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object { }

    public static class Graphics
    {
        /// <summary>
        /// Does nothing in this stub, so dest keeps its contents; Unity draws source into dest
        /// through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>Settings view; a copy still writes through to its particle system, as in the engine.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
        }

        private bool loop = true;
        private float duration = 5f;
        private bool playOnAwake = true;
        [NonSerialized] private bool playing;
        [NonSerialized] private float time;

        public MainModule main { get { return new MainModule(this); } }

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; time = 0f; }
        public bool IsAlive() { return playing; }

        private void OnEnable() { if (playOnAwake) Play(); }
        private void OnDisable() { playing = false; }

        private void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (!loop && time >= duration) playing = false;
        }
    }
}
