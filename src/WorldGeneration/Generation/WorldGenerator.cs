using UnityEngine;

namespace MyBlocks.WorldGeneration.Generation
{
    /// <summary>
    /// Makes new worlds from a biome.
    /// </summary>
    public static class WorldGenerator
    {
        public const int SoilDepth = 4;
        /// <summary>
        /// The surface rises and falls up to this many blocks around the given height.
        /// </summary>
        public const float SurfaceAmplitude = 8f;
        public const float SurfaceScale = 0.05f;

        /// <summary>
        /// A world of size blocks whose surface, shaped by the seed, lies around surfaceHeight, with
        /// its spawn point on the surface in the middle.
        /// </summary>
        public static World GenerateWorld(string worldId, Vector2Int size, Identifier biomeIdentifier, float seed, int surfaceHeight)
        {
            Biome biome = BiomeManager.Instance.GetItem(biomeIdentifier.ToString());
            var world = new World(worldId, size);

            for (int x = 0; x < size.x; x++)
            {
                int surface = SurfaceAt(x, seed, surfaceHeight, size.y);
                for (int y = 0; y <= surface; y++)
                {
                    var position = new Vector2Int(x, y);
                    world.SetBlock(position, y == surface ? biome.SurfaceBlock : y > surface - SoilDepth ? biome.SoilBlock : biome.StoneBlock);
                    world.SetPanel(position, biome.Panel);
                }
            }

            int spawnX = size.x / 2;
            world.SetSpawnPoint(new Vector2Int(spawnX, SurfaceAt(spawnX, seed, surfaceHeight, size.y) + 1));
            return world;
        }

        private static int SurfaceAt(int x, float seed, int surfaceHeight, int worldHeight)
        {
            float noise = Mathf.PerlinNoise(x * SurfaceScale + seed, seed);
            return Mathf.Clamp(surfaceHeight + Mathf.RoundToInt((noise - 0.5f) * 2f * SurfaceAmplitude), 0, worldHeight - 2);
        }
    }
}
