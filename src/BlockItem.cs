namespace MyBlocks
{
    /// <summary>
    /// The item of a block, under the block's identifier.
    /// </summary>
    public class BlockItem : Item
    {
        public BlockItem(BlockDefinition block) : base(block.Identifier)
        {
            Block = block;
        }

        public BlockDefinition Block { get; }
    }
}
