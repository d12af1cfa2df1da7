using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A Size by Size square of a world's blocks and back panels.
    /// </summary>
    public class Chunk
    {
        public const int Size = 32;

        public Chunk(World world, Vector2Int chunkPosition)
        {
            World = world;
            ChunkPosition = chunkPosition;
        }

        public World World { get; }
        public Vector2Int ChunkPosition { get; }
        public BlockData[,] Blocks { get; } = new BlockData[Size, Size];
        public PanelData[,] Panels { get; } = new PanelData[Size, Size];
    }
}
