// Stand-in for the Unity engine (UnityEngine): readable textures that keep their pixels, a real
// atlas packer, sprites and materials with named texture slots.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        RGBA32
    }

    public enum FilterMode
    {
        Point
    }

    public enum TextureWrapMode
    {
        Clamp,
        Repeat
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// Always true; in Unity a texture can be non-readable, and then GetPixel and SetPixel
        /// throw.
        /// </summary>
        public bool isReadable => true;
    }

    public sealed class Texture2D : Texture
    {
        private readonly TextureFormat _format;
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored; in Unity, true gives the texture mipmap levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _format = textureFormat;
        }

        /// <summary>
        /// Pixels are allocated when first touched, so a large empty texture costs nothing.
        /// </summary>
        private Color[] Pixels => _pixels ??= new Color[width * height];

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = null;
            return true;
        }

        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];

        public void SetPixel(int x, int y, Color color)
        {
            if (_format == TextureFormat.RGB24)
                color.a = 1f;
            Pixels[Index(x, y)] = color;
        }

        /// <summary>
        /// Empty; SetPixel changes are read back by GetPixel at once, and there is no GPU copy to
        /// upload as in Unity.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Packs the textures into this one, padding pixels apart, resizing it to the smallest power
        /// of two square that holds them (at most maximumAtlasSize). Returns each texture's rect in
        /// 0..1 units, in the order given.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            var order = Enumerable.Range(0, textures.Length).OrderByDescending(i => textures[i].height).ToArray();
            var positions = new Vector2Int[textures.Length];
            int size = 1;
            // Unity scales the textures down when they do not fit within maximumAtlasSize; this
            // packer never shrinks them and stops doubling once size is no longer below that
            // limit.
            while (!TryPlace(textures, order, padding, size, positions) && size < maximumAtlasSize)
                size *= 2;

            Reinitialize(size, size);
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D texture = textures[i];
                for (int y = 0; y < texture.height; y++)
                {
                    for (int x = 0; x < texture.width; x++)
                        SetPixel(positions[i].x + x, positions[i].y + y, texture.GetPixel(x, y));
                }
                rects[i] = new Rect((float)positions[i].x / size, (float)positions[i].y / size, (float)texture.width / size, (float)texture.height / size);
            }
            return rects;
        }

        /// <summary>
        /// Shelf packing: rows of textures, tallest first, padding between neighbours and rows.
        /// </summary>
        private static bool TryPlace(Texture2D[] textures, int[] order, int padding, int size, Vector2Int[] positions)
        {
            int x = 0, y = 0, rowHeight = 0;
            foreach (int i in order)
            {
                if (x > 0 && x + textures[i].width > size)
                {
                    x = 0;
                    y += rowHeight + padding;
                    rowHeight = 0;
                }
                if (x + textures[i].width > size || y + textures[i].height > size)
                    return false;

                positions[i] = new Vector2Int(x, y);
                x += textures[i].width + padding;
                rowHeight = Math.Max(rowHeight, textures[i].height);
            }
            return true;
        }

        internal void SetPixels(int width, int height, Color[] pixels)
        {
            this.width = width;
            this.height = height;
            _pixels = pixels;
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = (x % width + width) % width;
                y = (y % height + height) % height;
            }
            return Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Decodes PNG or JPG data into the texture, resizing it; rows run bottom-up as in Unity.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }

            var pixels = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            tex.SetPixels(image.Width, image.Height, pixels);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// The texture properties that the material's shader has.
        /// </summary>
        [SerializeField] private string[] _textureSlots = new string[0];
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            _textureSlots = source._textureSlots;
            _textures = new Dictionary<string, Texture>(source._textures);
            _floats = new Dictionary<string, float>(source._floats);
        }

        public Color color { get; set; } = Color.white;

        public bool HasTexture(string name) => _textureSlots.Contains(name);
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture texture) ? texture : null;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
    }
}
