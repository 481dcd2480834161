// Stand-in for UnityEngine (Unity engine core): asset types (Material, Shader, textures, Sprite, Mesh, TextAsset) keeping their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                    Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        public static Shader Find(string name)
        {
            // Any name gives a shader here, made and cached on the first lookup, whereas Unity
            // returns null for a shader it cannot find.
            if (!Shaders.TryGetValue(name, out Shader s))
                Shaders[name] = s = new Shader { objectName = name };
            return s;
        }

        public static void SetGlobalTexture(int id, Texture t) => Globals[id] = t;
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; objectName = ""; }

        public Material(Material source)
        {
            shader = source.shader;
            objectName = source.objectName;
            foreach (var kv in source.values)
                values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        public void SetFloat(int id, float v) => values[id] = v;
        public float GetFloat(int id) => values.TryGetValue(id, out object v) ? Convert.ToSingle(v) : 0f;
        public void SetInt(int id, int v) => values[id] = (float)v;
        public void SetInt(string name, int v) => SetInt(Shader.PropertyToID(name), v);
        public int GetInt(int id) => (int)GetFloat(id);
        public void SetColor(int id, Color v) => values[id] = v;
        public Color GetColor(int id) => values.TryGetValue(id, out object v) && v is Color c ? c : Color.white;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int id, float v) => values[id] = v;
        public void SetColor(int id, Color v) => values[id] = v;

        internal void CopyFrom(MaterialPropertyBlock o)
        {
            values.Clear();
            foreach (var kv in o.values)
                values[kv.Key] = kv.Value;
        }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mipChain are ignored, so every texture holds Color32 pixels with no mip
        /// levels, whereas Unity keeps the format it was given.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            objectName = "";
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            base.width = w;
            base.height = h;
            pixels = new Color32[Math.Max(0, w * h)];
        }

        /// <summary>Copies from the active render target; nothing is rendered here, so the pixels become opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                    pixels[y * width + x] = new Color32(0, 0, 0, 255);
        }

        /// <summary>No image codec here: the bytes are the raw RGBA pixels behind a width/height header, which LoadImage reads back.</summary>
        public byte[] EncodeToJPG()
        {
            var data = new byte[8 + pixels.Length * 4];
            BitConverter.GetBytes(width).CopyTo(data, 0);
            BitConverter.GetBytes(height).CopyTo(data, 4);
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                data[8 + i * 4] = c.r; data[9 + i * 4] = c.g; data[10 + i * 4] = c.b; data[11 + i * 4] = c.a;
            }
            return data;
        }

        /// <summary>
        /// Only the raw layout written by EncodeToJPG loads here, and real PNG or JPG bytes, which
        /// Unity decodes, give false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8)
                return false;
            int w = BitConverter.ToInt32(data, 0), h = BitConverter.ToInt32(data, 4);
            if (w < 0 || h < 0 || (long)w * h * 4 + 8 != data.Length)
                return false;
            Resize(w, h);
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[8 + i * 4], data[9 + i * 4], data[10 + i * 4], data[11 + i * 4]);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
        {
            objectName = "";
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            RenderTexture rt = Pool.Find(r => r.width == width && r.height == height && r.depth == depthBuffer);
            if (rt == null)
                return new RenderTexture(width, height, depthBuffer);
            Pool.Remove(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture rt)
        {
            if (rt != null && !Pool.Contains(rt))
                Pool.Add(rt);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, objectName = "" };
    }

    public sealed class Mesh : Object
    {
        private Color32[] vertexColors = new Color32[0];

        public Mesh() { objectName = ""; }

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int vertexCount => vertices.Length;
        public Color32[] colors32 { get => (Color32[])vertexColors.Clone(); set => vertexColors = (Color32[])value.Clone(); }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            objectName = "";
            this.text = text ?? "";
        }

        public string text { get; }
    }
}
