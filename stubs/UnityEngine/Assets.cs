// Stands in for the Unity engine: textures with real pixels, sprites, and assets that only hold their values (materials, shaders, meshes, fonts, audio clips).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Clamp = 1, Mirror = 2 }

    public enum SpriteMeshType { FullRect = 0 }

    public class Texture : Object
    {
        internal int w, h;

        internal Texture() { }

        public virtual int width => w;

        public virtual int height => h;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        // Rows from the bottom, as in the engine.
        internal Color[] pixels;
        static Texture2D white;

        /// <summary>
        /// Both textureFormat and mipChain are ignored here, and every pixel is kept as a Color.
        /// Unity uses the format for storage and builds mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "white" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * w + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = Color32.From(pixels[i]);
            return result;
        }

        /// <summary>
        /// This does nothing: pixels stay readable even when makeNoLongerReadable is true. Unity
        /// uploads to the GPU and then frees the CPU copy in that case.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        Texture2D source;
        Rect area;
        Vector2 pivot;
        float unitPixels;

        internal Sprite() { }

        public Texture2D texture => source;

        public Rect rect => area;

        // Size is the rect in world units; the pivot (0..1 of the rect) sits at the origin.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(area.width / unitPixels, area.height / unitPixels, 0);
                return new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { source = texture, area = rect, pivot = pivot, unitPixels = pixelsPerUnit, name = texture == null ? "" : texture.name };
        }

        /// <summary>
        /// extrude and meshType are dropped, unlike in Unity, which uses them to build the sprite
        /// mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        internal Shader() { }

        /// <summary>
        /// Any name gives a shader, and the same one for a repeated name, so this never returns
        /// null. Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader) || shader == null) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public sealed class Material : Object
    {
        internal readonly Shader shader;
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }

        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) { colors[name] = value; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }

        public Vector2[] uv { get; set; }

        public int[] triangles { get; set; }

        public Color[] colors { get; set; }

        public void MarkDynamic() { }

        /// <summary>
        /// This does nothing. In Unity it computes the mesh bounds from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public sealed class Font : Object
    {
        internal Font() { }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
    }
}
