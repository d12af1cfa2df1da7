using UnityEngine;

namespace MyBlocks.Blocks
{
    /// <summary>
    /// The object behind a placed block whose type has behaviour. The world makes it when the block
    /// is placed and disposes of it when the block is replaced.
    /// </summary>
    public class FunctionalBlock
    {
        public FunctionalBlock(BlockDefinition blockDefinition, Chunk chunk, Vector2Int blockPosition, BlockState state)
        {
            BlockDefinition = blockDefinition;
            Chunk = chunk;
            BlockPosition = blockPosition;
            State = state;
        }

        public BlockDefinition BlockDefinition { get; }
        public Chunk Chunk { get; }
        public Vector2Int BlockPosition { get; }
        public BlockState State { get; }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// When a player breaks the block, before it is replaced.
        /// </summary>
        public virtual void OnPlayerBreak(SharedPlayer player)
        {
        }

        /// <summary>
        /// Tells the world that this block changed, and its four neighbours too when asked.
        /// </summary>
        public void UpdateBlock(bool updateNeighbours)
        {
            Chunk.World.UpdateBlock(BlockPosition);
            if (!updateNeighbours)
                return;

            Chunk.World.UpdateBlock(BlockPosition + new Vector2Int(1, 0));
            Chunk.World.UpdateBlock(BlockPosition + new Vector2Int(-1, 0));
            Chunk.World.UpdateBlock(BlockPosition + new Vector2Int(0, 1));
            Chunk.World.UpdateBlock(BlockPosition + new Vector2Int(0, -1));
        }
    }
}
