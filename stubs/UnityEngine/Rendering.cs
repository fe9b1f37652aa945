// Stand-in of Unity's textures, sprites, shaders, materials and renderers for running the mod library without Unity: they hold values, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType
    {
        Color,
        Vector,
        Float,
        Range,
        Texture,
        Int
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>
    /// Pixels are kept per mip level, 8 bits a channel, rows from the bottom up.
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly Color32[][] mips;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            int count = 1;
            if (mipChain)
            {
                for (int size = Math.Max(width, height); size > 1; size >>= 1)
                {
                    count++;
                }
            }
            mips = new Color32[count][];
            for (int level = 0; level < count; level++)
            {
                mips[level] = new Color32[MipWidth(level) * MipHeight(level)];
            }
        }

        public int mipmapCount => mips.Length;

        private int MipWidth(int level) => Math.Max(1, width >> level);

        private int MipHeight(int level) => Math.Max(1, height >> level);

        public Color32[] GetPixels32(int miplevel = 0) => (Color32[])mips[miplevel].Clone();

        public Color[] GetPixels(int miplevel = 0) => GetPixels(0, 0, MipWidth(miplevel), MipHeight(miplevel), miplevel);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            int w = MipWidth(miplevel);
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > MipHeight(miplevel))
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
            Color[] result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    result[row * blockWidth + col] = mips[miplevel][(y + row) * w + x + col];
                }
            }
            return result;
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            if (colors.Length != mips[miplevel].Length)
            {
                throw new ArgumentException("Array size is wrong for this mip level");
            }
            Array.Copy(colors, mips[miplevel], colors.Length);
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            if (colors.Length != mips[miplevel].Length)
            {
                throw new ArgumentException("Array size is wrong for this mip level");
            }
            for (int i = 0; i < colors.Length; i++)
            {
                mips[miplevel][i] = colors[i];
            }
        }

        /// <summary>
        /// With updateMipmaps, every lower level is rebuilt from the level above by averaging 2x2 blocks.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // makeNoLongerReadable is ignored here, so pixels stay readable afterwards; in Unity,
            // true frees the CPU copy and later pixel reads fail.
            if (!updateMipmaps)
            {
                return;
            }
            for (int level = 1; level < mips.Length; level++)
            {
                int pw = MipWidth(level - 1), ph = MipHeight(level - 1), w = MipWidth(level), h = MipHeight(level);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                        {
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(pw - 1, x * 2 + dx), sy = Math.Min(ph - 1, y * 2 + dy);
                                Color32 c = mips[level - 1][sy * pw + sx];
                                r += c.r;
                                g += c.g;
                                b += c.b;
                                a += c.a;
                                n++;
                            }
                        }
                        mips[level][y * w + x] = new Color32((byte)((r + n / 2) / n), (byte)((g + n / 2) / n), (byte)((b + n / 2) / n), (byte)((a + n / 2) / n));
                    }
                }
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    /// <summary>
    /// Shaders are found by name in a table; the host's part registers a shader's properties
    /// with AddProperty. Find of an unknown name makes an empty shader of that name.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> table = new Dictionary<string, Shader>();
        private readonly List<(string name, ShaderPropertyType type, object value)> properties = new List<(string, ShaderPropertyType, object)>();

        static Shader()
        {
            Shader sprites = Find("Sprites/Default");
            sprites.AddProperty("_MainTex", ShaderPropertyType.Texture);
            sprites.AddProperty("_Color", ShaderPropertyType.Color, Color.white);
        }

        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for an unknown name; here the new shader is also kept
            // in the table, so later calls with that name return the same instance.
            if (!table.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                table[name] = shader;
            }
            return shader;
        }

        /// <summary>
        /// Declares a property; defaultValue (float, Color, Vector4 or Texture) is what a new material holds.
        /// </summary>
        public void AddProperty(string propertyName, ShaderPropertyType type, object defaultValue = null)
        {
            properties.Add((propertyName, type, defaultValue));
        }

        public int GetPropertyCount() => properties.Count;

        public string GetPropertyName(int propertyIndex) => properties[propertyIndex].name;

        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;


        internal object GetDefault(int propertyIndex) => properties[propertyIndex].value;
    }

    /// <summary>
    /// Values by property name: floats, colours and vectors (one store, as Unity keeps them), textures.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                string property = shader.GetPropertyName(i);
                object value = shader.GetDefault(i);
                switch (shader.GetPropertyType(i))
                {
                    case ShaderPropertyType.Color:
                    case ShaderPropertyType.Vector:
                        vectors[property] = value is Color c ? (Vector4)c : value is Vector4 v ? v : Vector4.zero;
                        break;
                    case ShaderPropertyType.Texture:
                        textures[property] = value as Texture;
                        break;
                    default:
                        floats[property] = value is float f ? f : 0f;
                        break;
                }
            }
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }


        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;

        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out float value) ? value : 0f;

        public void SetColor(string propertyName, Color value) => vectors[propertyName] = value;

        public Color GetColor(string propertyName) => vectors.TryGetValue(propertyName, out Vector4 value) ? value : Vector4.zero;

        public void SetVector(string propertyName, Vector4 value) => vectors[propertyName] = value;

        public Vector4 GetVector(string propertyName) => vectors.TryGetValue(propertyName, out Vector4 value) ? value : Vector4.zero;

        public void SetTexture(string propertyName, Texture value) => textures[propertyName] = value;

        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out Texture value) ? value : null;
    }

    public class Renderer : Component
    {
        private Material instance;

        public bool enabled { get; set; } = true;

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }

        public Material sharedMaterial { get; set; }

        /// <summary>
        /// The first read gives this renderer a copy of its shared material, named "... (Instance)", and keeps using it.
        /// Read on a destroyed renderer, it throws, as Unity does.
        /// </summary>
        public Material material
        {
            get
            {
                if (destroyed)
                    throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, instance))
                {
                    instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    sharedMaterial = instance;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer()
        {
            sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        }

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public Vector3 GetPosition(int index) => positions[index];

        /// <summary>
        /// Sets as many points as both the array and positionCount hold.
        /// </summary>
        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }
    }
}
