using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Singleton that owns the texture atlases. Each TextureType gets one atlas holding every
    /// loaded texture in the same order, and each MaterialType binds one of those atlases to a
    /// material.
    /// </summary>
    public class TextureManager : Singleton<TextureManager>
    {
        /// <summary>
        /// Material types enum for every type of renderer.
        /// </summary>
        public enum MaterialType
        {
            Opaque,
            Transparent,
            Liquid,
            Items,
            UI,
            UIMasked
        }

        /// <summary>
        /// Texture type enum used to decide what atlas texture should be used.
        /// </summary>
        public enum TextureType
        {
            Opaque,
            Transparent
        }

        [System.Serializable]
        private class MaterialData
        {
            public Texture2D Atlas;
            public Material TextureMaterial;
            public bool HasCollisions;
            public TextureType TextureType;
        }

        [System.Serializable]
        private class TextureData
        {
            public Texture2D Atlas;
        }

        /// <summary>
        /// Atlases are resized to this square size before packing, and PackTextures never grows an
        /// atlas beyond it.
        /// </summary>
        public const int MaxAtlasSize = 8192;
        /// <summary>
        /// Gap in pixels between packed textures. ColorExistingPadding fills half of it (16 pixels)
        /// on each side of every rect, so sampling just outside a rect repeats its own border
        /// instead of a neighbour's pixels.
        /// </summary>
        public const int AtlasPadding = 32;
        public const string TexturePath = "/Textures";
        public const string DefaultTexturePackName = "default";

        // {"default": 0}
        private Dictionary<string, int> _textureIndexDictionary = new Dictionary<string, int>();

        // {TextureType: [Rect, Rect...]}
        private Dictionary<TextureType, Rect[]> _textureRects = new Dictionary<TextureType, Rect[]>();

        // {TextureType: [Sprite, Sprite...]}
        private Dictionary<TextureType, Sprite[]> _textureSprites = new Dictionary<TextureType, Sprite[]>();

        // {TextureType: TextureData}
        private Dictionary<TextureType, TextureData> _textureAtlases = new Dictionary<TextureType, TextureData>();

        // {MaterialType: MaterialData}
        private Dictionary<MaterialType, MaterialData> _atlases = new Dictionary<MaterialType, MaterialData>();

        // {MaterialType: TextureType}
        private Dictionary<MaterialType, TextureType> _materialTextureDictionary =
            new Dictionary<MaterialType, TextureType>();

        // {"default": MaterialType.Opaque, "UI": MaterialType.UI...}
        private Dictionary<string, MaterialType> _materialTypes = new Dictionary<string, MaterialType>();

        // {"default": TextureType.Opaque, "UI": TextureType.Transparent...}
        private Dictionary<string, TextureType> _textureTypes = new Dictionary<string, TextureType>();

        private TextureMaterialData _materialData;

        /// <summary>
        /// All loaded textures in index order, built-in resources first and external files after.
        /// The indices in _textureIndexDictionary and in every rect and sprite array point into
        /// this order.
        /// </summary>
        private Texture2D[] _textures;

        public string[] TextureTypeIDs => _materialTypes.Keys.ToArray();
        public MaterialType[] TextureTypes => _atlases.Keys.ToArray();

        protected override void Initialize()
        {
            base.Initialize();

            // Takes the first TextureMaterialData found anywhere under Resources. At least one
            // must exist, or indexing [0] throws.
            _materialData = Resources.LoadAll<TextureMaterialData>("")[0];

            ReloadTextures();
        }

        /// <summary>
        /// Clears the old atlases and reinitializes textures according to the texture type (and material).
        /// </summary>
        public void ReloadTextures()
        {
            // Atlases must be registered before materials, because AddMaterial looks up the atlas
            // by texture type. The opaque atlas has no alpha channel (RGB24) and the transparent
            // one keeps alpha.
            Texture2D opaqueAtlas = new Texture2D(1, 1, TextureFormat.RGB24, true)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            AddTextureAtlas(TextureType.Opaque.ToString(), TextureType.Opaque, opaqueAtlas);

            Texture2D transparentAtlas = new Texture2D(1, 1, TextureFormat.RGBA32, true)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            AddTextureAtlas(TextureType.Transparent.ToString(), TextureType.Transparent, transparentAtlas);

            // Every material except Opaque shares the transparent atlas. Liquid is the only
            // material registered without collisions.
            AddMaterial(MaterialType.Opaque.ToString(), MaterialType.Opaque, TextureType.Opaque,
                _materialData.OpaqueMaterial, true);
            AddMaterial(MaterialType.Transparent.ToString(), MaterialType.Transparent, TextureType.Transparent,
                _materialData.TransparentMaterial, true);
            AddMaterial(MaterialType.Liquid.ToString(), MaterialType.Liquid, TextureType.Transparent,
                _materialData.LiquidMaterial, false);
            AddMaterial(MaterialType.Items.ToString(), MaterialType.Items, TextureType.Transparent,
                _materialData.ItemsMaterial, true);
            AddMaterial(MaterialType.UI.ToString(), MaterialType.UI, TextureType.Transparent, _materialData.UIMaterial,
                true);
            AddMaterial(MaterialType.UIMasked.ToString(), MaterialType.UIMasked, TextureType.Transparent,
                _materialData.UIMaskedMaterial, true);

            ReloadTextures(DefaultTexturePackName);
        }

        /// <summary>
        /// Gets the material type with the specified texture type id.
        /// </summary>
        /// <param name="textureTypeId">The texture type name.</param>
        /// <returns>MaterialType</returns>
        public MaterialType GetTextureType(string textureTypeId)
        {
            // Throws KeyNotFoundException for an id not registered through AddMaterial.
            return _materialTypes[textureTypeId];
        }

        /// <summary>
        /// Reloads given textures packs and reinitializes the atlases with these textures.
        /// </summary>
        /// <param name="texturePack">The textures pack folder name. </param>
        public void ReloadTextures(string texturePack)
        {
            Resources.UnloadUnusedAssets();
            _textureIndexDictionary.Clear();

            // Only readable textures are kept, because packing has to read their pixels.
            Texture2D[] defaultTextures = Resources.LoadAll<Texture2D>("Textures/" + texturePack)
                .Where(x => x.isReadable)
                .ToArray();

            if (defaultTextures == null)
            {
                defaultTextures = new Texture2D[0];
            }

            // Built-in textures are indexed by asset name. A later entry with the same name,
            // including an external file, overwrites the earlier index.
            for (int i = 0; i < defaultTextures.Length; i++)
            {
                string textureKey = defaultTextures[i].name;
                _textureIndexDictionary[textureKey] = i;
            }

            List<string> externalFilePaths = LoadExternalTextures(texturePack);
            Texture2D[] textures = new Texture2D[externalFilePaths.Count];

            for (int i = 0; i < externalFilePaths.Count; i++)
            {
                // Splitting on both path separators and on '.' leaves the file name without
                // extension second from last: ".../default/stone.png" gives "stone". For "a.b.png"
                // only "b" is kept.
                string[] textureNames = externalFilePaths[i].Split('/', '\\', '.');
                string textureName = textureNames[textureNames.Length - 2];

                // External textures are indexed after all built-in ones. With 10 built-ins, the
                // third file gets index 12.
                _textureIndexDictionary[textureName] = defaultTextures.Length + i;

                byte[] fileData = File.ReadAllBytes(externalFilePaths[i]);
                // LoadImage replaces this 1x1 placeholder with the image's real size and pixels.
                textures[i] = new Texture2D(1, 1);

                ImageConversion.LoadImage(textures[i], fileData);
            }

            _textures = new Texture2D[defaultTextures.Length + textures.Length];

            for (int i = 0; i < defaultTextures.Length; i++)
            {
                _textures[i] = defaultTextures[i];
            }

            for (int i = 0; i < textures.Length; i++)
            {
                _textures[defaultTextures.Length + i] = textures[i];
            }

            defaultTextures = null;
            textures = null;

            //Prevents leaked memory that is still in use but hasn't been cleared after atlas generation.
            System.GC.Collect();

            // Every atlas is packed from the full _textures list, so index i names the same
            // texture in every atlas's rects and sprites. Padding is filled after packing and
            // before the sprites are cut.
            foreach (KeyValuePair<TextureType, TextureData> textureAtlas in _textureAtlases)
            {
                _textureRects[textureAtlas.Key] = CreateAtlasTexture(textureAtlas.Value.Atlas);
                Rect[] rects = _textureRects[textureAtlas.Key];
                ColorExistingPadding(textureAtlas.Value.Atlas, rects, AtlasPadding);

                _textureSprites[textureAtlas.Key] = new Sprite[rects.Length];
                Sprite[] sprites = _textureSprites[textureAtlas.Key];
                for (int i = 0; i < rects.Length; i++)
                {
                    sprites[i] = CreateSprite(textureAtlas.Value.Atlas, rects[i]);
                }
            }

            foreach (KeyValuePair<MaterialType, MaterialData> atlas in _atlases)
            {
                // Shaders name the main texture either _BaseMap or _MainTex. Whichever the
                // material has is pointed at the atlas of its texture type.
                if (atlas.Value.TextureMaterial.HasTexture("_BaseMap"))
                {
                    atlas.Value.TextureMaterial.SetTexture("_BaseMap", atlas.Value.Atlas);
                }

                if (atlas.Value.TextureMaterial.HasTexture("_MainTex"))
                {
                    atlas.Value.TextureMaterial.SetTexture("_MainTex", atlas.Value.Atlas);
                }
            }

            System.GC.Collect();
        }

        /// <summary>
        /// PackTextures resizes atlasTexture in place. It returns rects in 0..1 UV units, one per
        /// entry of _textures, in the same order.
        /// </summary>
        public Rect[] CreateAtlasTexture(Texture2D atlasTexture)
        {
            return atlasTexture.PackTextures(_textures, AtlasPadding, MaxAtlasSize);
        }

        /// <summary>
        /// Searches only the top folder of the pack; LookForTexturesIn recurses instead. A missing
        /// folder gives an empty list.
        /// </summary>
        private List<string> LoadExternalTextures(string texturePack)
        {
            string texturesDirectory = Application.dataPath + "/Textures/" + texturePack + "/";
            List<string> files = new List<string>();

            if (!Directory.Exists(texturesDirectory))
            {
                return files;
            }

            for (int i = 0; i < AllowedFileExtensions.Length; i++)
            {
                files.AddRange(Directory.GetFiles(texturesDirectory, AllowedFileExtensions[i]));
            }

            return files;
        }

        /// <summary>
        /// Adds a texture atlas with a given texture type id name (so it can be accessed by another mod to register
        /// something that uses your texture types for atlas reloading).
        /// </summary>
        /// <param name="textureTypeId">The texture ID name to be used for texture type registering.</param>
        /// <param name="textureType">The texture type to be used to decide what to reload the atlas with.</param>
        /// <param name="atlas">The initial atlas for the atlas reinitialization.</param>
        public void AddTextureAtlas(string textureTypeId, TextureType textureType, Texture2D atlas)
        {
            // The given texture is resized to MaxAtlasSize square. Registering a texture type
            // again replaces its atlas here, but materials added earlier keep the atlas they
            // captured.
            atlas.Reinitialize(MaxAtlasSize, MaxAtlasSize);

            TextureData textureData = new TextureData {Atlas = atlas};
            _textureTypes[textureTypeId] = textureType;
            _textureAtlases[textureType] = textureData;
        }

        /// <summary>
        /// Assigns a material to textures, should never be called in another mod.
        /// </summary>
        /// <param name="materialTypeId">Material type string (used for serialization).</param>
        /// <param name="materialType">Material type enumerator used to decide where to take the textures from.</param>
        /// <param name="textureType">The texture type used for texture handling.></param>
        /// <param name="textureMaterial">The material of which the main texture should get atlased.</param>
        /// <param name="hasCollisions">Tells us whether the textures with this material need collisions.</param>
        public void AddMaterial(string materialTypeId, MaterialType materialType, TextureType textureType,
            Material textureMaterial, bool hasCollisions)
        {
            // The atlas for textureType must already be added, or this lookup throws.
            MaterialData materialData = new MaterialData
            {
                Atlas = _textureAtlases[textureType].Atlas, TextureMaterial = textureMaterial,
                HasCollisions = hasCollisions, TextureType = textureType
            };
            _materialTextureDictionary[materialType] = textureType;
            _materialTypes[materialTypeId] = materialType;
            _atlases[materialType] = materialData;
        }

        /// <summary>
        /// Copies each rect's edge pixels outward by padding / 2 pixels, corners included. Rects
        /// are in UV units and are converted to pixels with inclusive end coordinates, hence the
        /// -1. Example: xMin 0.5 on an 8192 atlas gives startX 4096.
        /// </summary>
        private void ColorExistingPadding(Texture2D texture, Rect[] rects, int padding)
        {
            padding = padding / 2;
            for (int j = 0; j < rects.Length; j++)
            {
                Rect rect = rects[j];

                int startX = (int) (rect.xMin * texture.width);
                int startY = (int) (rect.yMin * texture.height);
                int endX = (int) (rect.xMax * texture.width) - 1;
                int endY = (int) (rect.yMax * texture.height) - 1;

                for (int x = startX; x <= endX; x++)
                {
                    Color startColor = texture.GetPixel(x, startY);
                    Color endColor = texture.GetPixel(x, endY);
                    for (int i = 1; i <= padding; i++)
                    {
                        texture.SetPixel(x, startY - i, startColor);
                        texture.SetPixel(x, endY + i, endColor);
                    }
                }

                for (int y = startY; y <= endY; y++)
                {
                    Color startColor = texture.GetPixel(startX, y);
                    Color endColor = texture.GetPixel(endX, y);
                    for (int i = 1; i <= padding; i++)
                    {
                        texture.SetPixel(startX - i, y, startColor);
                        texture.SetPixel(endX + i, y, endColor);
                    }
                }

                Color startStartColor = texture.GetPixel(startX, startY);
                Color endStartColor = texture.GetPixel(endX, startY);
                Color startEndColor = texture.GetPixel(startX, endY);
                Color endEndColor = texture.GetPixel(endX, endY);

                for (int x = 1; x <= padding; x++)
                {
                    for (int y = 1; y <= padding; y++)
                    {
                        texture.SetPixel(startX - x, startY - y, startStartColor);
                        texture.SetPixel(endX + x, startY - y, endStartColor);
                        texture.SetPixel(startX - x, endY + y, startEndColor);
                        texture.SetPixel(endX + x, endY + y, endEndColor);
                    }
                }
            }

            // Without Apply the SetPixel changes stay on the CPU copy and the GPU atlas keeps no
            // padding.
            texture.Apply();
        }

        /// <summary>
        /// Converts a 0..1 UV rect to pixels for Sprite.Create. The pivot is bottom-left, and
        /// pixelsPerUnit equals the rect width, so every sprite is one world unit wide whatever its
        /// resolution.
        /// </summary>
        private Sprite CreateSprite(Texture2D texture, Rect rect)
        {
            rect.width *= texture.width;
            rect.height *= texture.height;

            rect.x *= texture.width;
            rect.y *= texture.height;

            return Sprite.Create(texture, rect, new Vector2(0, 0), rect.width, 1, SpriteMeshType.FullRect);
        }

        private Sprite CreateSprite(TextureType textureType, string textureID)
        {
            Texture2D atlasTexture = _textureAtlases[textureType].Atlas;
            Rect rect = GetTextureRect(textureType, textureID);

            return CreateSprite(atlasTexture, rect);
        }

        /// <summary>
        /// Returns true if the given textureId is in the dictionary.
        /// </summary>
        /// <param name="textureId">Texture ID of texture to be checked.</param>
        /// <returns></returns>
        public bool ContainsTexture(string textureId)
        {
            return _textureIndexDictionary.ContainsKey(textureId);
        }

        /// <summary>
        /// Returns a bool that tells us whether a texture with a given material type has collisions.
        /// </summary>
        /// <param name="textureType">Material type to be checked.</param>
        /// <returns>bool</returns>
        public bool TextureHasCollisions(MaterialType textureType)
        {
            return _atlases[textureType].HasCollisions;
        }

        /// <summary>
        /// Returns a texture material with the given texture type. 
        /// </summary>
        /// <param name="textureType">Texture type.</param>
        /// <returns>Material</returns>
        public Material GetTextureMaterial(MaterialType textureType)
        {
            return _atlases[textureType].TextureMaterial;
        }

        /// <summary>
        /// Returns a texture of the given material type. 
        /// </summary>
        /// <param name="textureType">Texture type.</param>
        /// <returns>Texture2D</returns>
        public Texture2D GetTexture(MaterialType textureType)
        {
            return _atlases[textureType].Atlas;
        }

        /// <summary>
        /// Returns a texture type of the given material type. 
        /// </summary>
        /// <param name="materialType">Material type.</param>
        /// <returns>TextureType</returns>
        public TextureType GetTextureType(MaterialType materialType)
        {
            if (_materialTextureDictionary.TryGetValue(materialType, out TextureType textureType))
            {
                return textureType;
            }

            return TextureType.Opaque;
        }

        /// <summary>
        /// Returns the texture rect for a given texture type and texture ID.
        /// </summary>
        /// <param name="textureType">Texture type.</param>
        /// <param name="textureID">Texture ID.</param>
        /// <returns>Rect</returns>
        public Rect GetTextureRect(TextureType textureType, string textureID)
        {
            // Throws if the id is unknown or the texture type has no packed rects yet.
            return _textureRects[textureType][_textureIndexDictionary[textureID]];
        }

        /// <summary>
        /// Returns a sprite from given texture type and texture ID.
        /// </summary>
        /// <param name="textureType">Texture type.</param>
        /// <param name="textureID">Texture ID.</param>
        /// <returns>Sprite</returns>
        public Sprite GetSprite(TextureType textureType, string textureID)
        {
            // Unlike GetTextureRect, this returns null instead of throwing for a null id, an
            // unpacked type or an unknown id.
            if (textureID == null)
            {
                return null;
            }

            if (!_textureSprites.TryGetValue(textureType, out Sprite[] spriteArray))
            {
                return null;
            }

            if (!_textureIndexDictionary.TryGetValue(textureID, out int textureIndex) || textureIndex == -1)
            {
                return null;
            }

            return spriteArray[textureIndex];
        }

        /// <summary>
        /// Remaps uvs[startIndex] to uvs[startIndex + count - 1] in place, from local 0..1 into the
        /// box [min, max]. Example: min (0.25, 0.5), max (0.5, 1) maps (0.5, 0.5) to (0.375, 0.75).
        /// </summary>
        public static void TransformUV(Vector2 min, Vector2 max, List<Vector2> uvs, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                uvs[i] = new Vector2(
                    Mathf.Lerp(min.x, max.x, uvs[i].x),
                    Mathf.Lerp(min.y, max.y, uvs[i].y)
                );
            }
        }

        public static void TransformLocalToGlobalUV(Rect rect, List<Vector2> uvs, int startIndex, int count)
        {
            TransformUV(rect.min, rect.max, uvs, startIndex, count);
        }

        /// <summary>
        /// Same, but the rect is in pixels and is divided by the texture size first.
        /// </summary>
        public static void TransformLocalToGlobalUV(Texture texture, Rect rect, List<Vector2> uvs, int startIndex,
            int count)
        {
            TransformUV(
                new Vector2(rect.xMin / texture.width, rect.yMin / texture.height),
                new Vector2(rect.xMax / texture.width, rect.yMax / texture.height),
                uvs, startIndex, count);
        }

        /// <summary>
        /// Treats the rect as a horizontal strip of stepCount equal frames and maps into frame
        /// animationStep. Example: xMin 0.2, width 0.4, stepCount 4, step 2 gives x from 0.4 to
        /// 0.5.
        /// </summary>
        public static void TransformLocalToGlobalUV(Rect rect, List<Vector2> uvs, int startIndex, int count,
            int animationStep, int stepCount)
        {
            float width = rect.width / stepCount;
            float x = rect.xMin + width * animationStep;
            TransformUV(
                new Vector2(x, rect.yMin),
                new Vector2(x + width, rect.yMax),
                uvs, startIndex, count);
        }

        /// <summary>
        /// Same as above, but the rect is in pixels and is divided by the texture size.
        /// </summary>
        public static void TransformLocalToGlobalUV(Texture texture, Rect rect, List<Vector2> uvs, int startIndex,
            int count, int animationStep, int stepCount)
        {
            float width = rect.width / stepCount;
            float x = rect.xMin + width * animationStep;
            TransformUV(
                new Vector2(x / texture.width, rect.yMin / texture.height),
                new Vector2((x + width) / texture.width, rect.yMax / texture.height),
                uvs, startIndex, count);
        }
        
        public static string[] AllowedFileExtensions = new string[]
        {
            "*.png", "*.jpg",
        };

        /// <summary>
        /// Unlike LoadExternalTextures, this recurses depth-first and yields a folder's own files
        /// (png before jpg) before those of its subfolders. Folders are read lazily as the result
        /// is enumerated.
        /// </summary>
        internal static IEnumerable<string> LookForTexturesIn(string directory)
        {
            if (!Directory.Exists(directory))
            {
                yield break;
            }

            for (int i = 0; i < AllowedFileExtensions.Length; i++)
            {
                
                foreach (string file in Directory.GetFiles(directory, AllowedFileExtensions[i]))
                {
                    yield return file;
                }
            }
            
            foreach (string folder in Directory.GetDirectories(directory))
            {
                foreach (string file in LookForTexturesIn(folder))
                {
                    yield return file;
                }
            }
        }
    }
}
