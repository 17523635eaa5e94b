// Stands in for Unity's assets: textures, sprites, materials and the Resources folders, which the
// build copies next to the program. A PNG loads as a Texture2D or a Sprite of the file's size.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Bilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, rect.size / pixelsPerUnit);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };

        // The mesh type and the 9-slice border only matter to drawing, which doesn't happen here.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            Create(texture, rect, pivot, pixelsPerUnit);
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>URP's Lit names: the main texture is _BaseMap and the colour _BaseColor.</summary>
    public sealed class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name ?? string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; }

        public Texture mainTexture
        {
            get => GetTexture("_BaseMap");
            set => SetTexture("_BaseMap", value);
        }

        public Color color
        {
            get => GetColor("_BaseColor");
            set => SetColor("_BaseColor", value);
        }

        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
    }

    public static class Resources
    {
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            if ((type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite)) && File.Exists(file + ".png"))
            {
                Texture2D texture = LoadPng(file + ".png");
                if (type != typeof(Sprite)) return texture;
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            // A material is a placeholder file: its name is what the scripts can tell apart.
            if (type == typeof(Material) && File.Exists(file + ".mat"))
                return new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = Path.GetFileName(file) };
            // A .asset file stands for a ScriptableObject (such as a font asset); only its presence counts.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".asset"))
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                return asset;
            }
            // Other assets are missing here, which Unity answers with null.
            return null;
        }

        /// <summary>A file's sprite, or every sprite of a folder.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png") : new[] { folder + ".png" };
            var found = new List<T>();
            foreach (string file in files)
                if (Load(Path.ChangeExtension(Path.GetRelativePath(Root, file), null), typeof(T)) is T asset) found.Add(asset);
            return found.ToArray();
        }

        private static Texture2D LoadPng(string file)
        {
            // A PNG's IHDR chunk holds its width and height as big-endian integers at bytes 16 and 20.
            byte[] head = new byte[24];
            using (FileStream s = File.OpenRead(file)) s.ReadExactly(head, 0, head.Length);
            int w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
            int h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
            return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(file) };
        }
    }
}
