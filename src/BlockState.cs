namespace MyBlocks
{
    /// <summary>
    /// Per-block data beside the block type: the rotation of a block that can be turned.
    /// </summary>
    public class BlockState
    {
        public BlockState(int rotation)
        {
            Rotation = rotation;
        }

        public int Rotation { get; }
    }
}
