/*
 * Checks that the texture manager packs every texture into an opaque and a transparent atlas, pads
 * each packed rect by repeating its edge pixels, and maps local UVs into atlas space. The atlas
 * tests read the pixel at each rect's lower-left corner and compare it with the colour of the
 * matching source texture loaded through Resources. WithExternalTexture points
 * Application.dataPath at a temporary folder holding one PNG, reloads the default pack, runs a
 * check, then restores the path and reloads again. Tests that use it therefore leave the shared
 * TextureManager.Instance as they found it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using MaterialType = MyBlocks.TextureManager.MaterialType;
using TextureType = MyBlocks.TextureManager.TextureType;

namespace MyBlocks.Tests
{
    public class TextureManagerTests
    {
        /// <summary>
        /// Ids of the built-in textures the first test expects in both atlases; each id is looked
        /// up both in the manager and under Textures/default in Resources.
        /// </summary>
        private static readonly string[] TextureIds =
        {
            "checkpoint", "damage_0", "damage_1", "damage_2", "damage_3", "dirt", "dirt_panel", "grass", "spikes", "stone"
        };

        [Fact]
        public void ReloadTextures_PacksEveryTextureIntoBothAtlases()
        {
            TextureManager textures = TextureManager.Instance;
            Texture2D opaqueAtlas = textures.GetTexture(MaterialType.Opaque);
            Texture2D transparentAtlas = textures.GetTexture(MaterialType.UI);

            // The opaque material holds its atlas under _BaseMap, while the UI material, used here
            // as the transparent one, holds its atlas under _MainTex.
            Assert.Same(opaqueAtlas, textures.GetTextureMaterial(MaterialType.Opaque).GetTexture("_BaseMap"));
            Assert.Same(transparentAtlas, textures.GetTextureMaterial(MaterialType.UI).GetTexture("_MainTex"));
            foreach ((TextureType type, Texture2D atlas) in new[] { (TextureType.Opaque, opaqueAtlas), (TextureType.Transparent, transparentAtlas) })
            {
                foreach (string id in TextureIds)
                {
                    Rect rect = textures.GetTextureRect(type, id);
                    Sprite sprite = textures.GetSprite(type, id);
                    // Rects are normalised, so multiplying by the atlas size gives the pixel of
                    // the rect's lower-left corner; for example xMin 0.25 on a 64-wide atlas reads
                    // column 16.
                    Assert.Equal(ColourOf(id), atlas.GetPixel((int)(rect.xMin * atlas.width), (int)(rect.yMin * atlas.height)));
                    Assert.Same(atlas, sprite.texture);
                    // The sprite rect is in pixels, and the test expects every built-in texture to
                    // be packed as 4 x 4 pixels.
                    Assert.Equal(new Rect(rect.x * atlas.width, rect.y * atlas.height, 4, 4), sprite.rect);
                }
            }
        }

        [Fact]
        public void ReloadTextures_ColoursThePaddingFromTheEdges()
        {
            // 4 x 4 pixels, each of its own colour.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAALElEQVR42g3HQQEAMBDCsMlBGEIqBWEVs8svL6FhwfBSWlbsZXRsuItUJsoHK/IYQbvQXfsAAAAASUVORK5CYII=");
            WithExternalTexture("edges", png, () =>
            {
                Texture2D atlas = TextureManager.Instance.GetTexture(MaterialType.Transparent);
                Rect rect = TextureManager.Instance.GetTextureRect(TextureType.Transparent, "edges");
                int x = (int)(rect.xMin * atlas.width), y = (int)(rect.yMin * atlas.height);
                // Half the atlas padding lies on each side of the rect, so the loops walk the rect
                // widened by that margin on all four sides.
                const int padding = TextureManager.AtlasPadding / 2;
                for (int dx = -padding; dx < 4 + padding; dx++)
                {
                    // Clamping dx and dy into 0..3 picks the nearest texel of the 4 x 4 image, so
                    // every padding pixel must equal the edge or corner pixel it extends; with a
                    // padding of 2, dx = -2 and dy = 5 are compared against texel (0, 3).
                    for (int dy = -padding; dy < 4 + padding; dy++)
                        Assert.Equal(atlas.GetPixel(x + Math.Clamp(dx, 0, 3), y + Math.Clamp(dy, 0, 3)), atlas.GetPixel(x + dx, y + dy));
                }
            });
            // The finally block has reloaded without the temporary folder, so the external id must
            // be gone again.
            Assert.False(TextureManager.Instance.ContainsTexture("edges"));
        }

        [Fact]
        public void ReloadTextures_IndexesExternalFilesAfterTheBuiltInOnes()
        {
            // The built-in damage_1 image is copied under the name stone, so the external file
            // shares a built-in id.
            byte[] damage = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "Textures", "default", "damage_1.png"));
            WithExternalTexture("stone", damage, () =>
            {
                Texture2D atlas = TextureManager.Instance.GetTexture(MaterialType.Opaque);
                Rect stone = TextureManager.Instance.GetTextureRect(TextureType.Opaque, "stone");
                // The stone rect now shows damage_1's colour yet differs from damage_1's rect, so
                // the external file got its own slot instead of reusing the other texture's.
                Assert.Equal(ColourOf("damage_1"), atlas.GetPixel((int)(stone.xMin * atlas.width), (int)(stone.yMin * atlas.height)));
                Assert.NotEqual(TextureManager.Instance.GetTextureRect(TextureType.Opaque, "damage_1"), stone);
            });
        }

        [Fact]
        public void TransformLocalToGlobalUV_MapsIntoTheRectOrItsAnimationFrame()
        {
            // The rect (0.2, 0.5, 0.4, 0.25) and the pixel rect (2, 2, 4, 1) on a 10 x 4 texture
            // cover the same area (2/10, 2/4, 4/10, 1/4), so both overloads must give the same
            // results.
            var rect = new Rect(0.2f, 0.5f, 0.4f, 0.25f);
            var texture = new Texture2D(10, 4);
            var pixelRect = new Rect(2, 2, 4, 1);

            // Corner (1, 1) lands at min + size: (0.2 + 0.4, 0.5 + 0.25) = (0.6, 0.75).
            AssertMapped(uvs => TextureManager.TransformLocalToGlobalUV(rect, uvs, 1, 2), new Vector2(0.2f, 0.5f), new Vector2(0.6f, 0.75f));
            AssertMapped(uvs => TextureManager.TransformLocalToGlobalUV(texture, pixelRect, uvs, 1, 2), new Vector2(0.2f, 0.5f), new Vector2(0.6f, 0.75f));
            // With the trailing 2 and 4, only the x range changes. It becomes a quarter of the
            // rect width (0.1), starting half-way across (0.2 + 0.4 × 0.5 = 0.4), which matches
            // frame 2 counted from zero among 4 frames placed side by side.
            AssertMapped(uvs => TextureManager.TransformLocalToGlobalUV(rect, uvs, 1, 2, 2, 4), new Vector2(0.4f, 0.5f), new Vector2(0.5f, 0.75f));
            AssertMapped(uvs => TextureManager.TransformLocalToGlobalUV(texture, pixelRect, uvs, 1, 2, 2, 4), new Vector2(0.4f, 0.5f), new Vector2(0.5f, 0.75f));
        }

        /// <summary>
        /// Transforms the corners (0, 0) and (1, 1) at indexes 1 and 2, after an entry it must leave alone.
        /// </summary>
        private static void AssertMapped(Action<List<Vector2>> transform, Vector2 min, Vector2 max)
        {
            // Entry 0 is a sentinel at (9, 9) that the transform must leave untouched.
            var uvs = new List<Vector2> { new Vector2(9, 9), new Vector2(0, 0), new Vector2(1, 1) };
            transform(uvs);
            Assert.Equal(new Vector2(9, 9), uvs[0]);
            foreach ((Vector2 expected, Vector2 actual) in new[] { (min, uvs[1]), (max, uvs[2]) })
            {
                // Components are compared to 5 decimal places to absorb float rounding, since 0.2
                // + 0.4 is not exactly 0.6 in floats.
                Assert.Equal(expected.x, actual.x, 5);
                Assert.Equal(expected.y, actual.y, 5);
            }
        }

        /// <summary>
        /// Runs check with the textures reloaded from a data folder holding Textures/default/{name}.png.
        /// </summary>
        private static void WithExternalTexture(string name, byte[] png, Action check)
        {
            // The real data path is saved before anything can fail, so finally can restore it.
            string dataPath = Application.dataPath;
            // A random folder name under the temp path keeps separate runs from colliding.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Textures", "default"));
            File.WriteAllBytes(Path.Combine(folder, "Textures", "default", name + ".png"), png);
            try
            {
                Application.dataPath = folder;
                // Reloading after the path change makes the manager read the temporary
                // Textures/default folder along with the built-in textures.
                TextureManager.Instance.ReloadTextures(TextureManager.DefaultTexturePackName);
                check();
            }
            finally
            {
                Application.dataPath = dataPath;
                // This reload runs even if check throws, rebuilding the atlases without the
                // temporary file before its folder is deleted.
                TextureManager.Instance.ReloadTextures(TextureManager.DefaultTexturePackName);
                Directory.Delete(folder, true);
            }
        }

        private static Color ColourOf(string textureId)
        {
            // The reference colour is the source texture's pixel (0, 0), the same lower-left
            // corner the tests sample in the atlas.
            return Resources.Load<Texture2D>("Textures/default/" + textureId).GetPixel(0, 0);
        }
    }
}
