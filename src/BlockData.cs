using MyBlocks.Blocks;

namespace MyBlocks
{
    /// <summary>
    /// What stands at one block position: its type, its state and, for functional types, its
    /// FunctionalBlock.
    /// </summary>
    public class BlockData
    {
        public BlockData(BlockDefinition block, BlockState state, FunctionalBlock functionalBlock)
        {
            Block = block;
            State = state;
            FunctionalBlock = functionalBlock;
        }

        public BlockDefinition Block { get; }
        public BlockState State { get; private set; }
        public FunctionalBlock FunctionalBlock { get; }

        public void SetState(BlockState state)
        {
            State = state;
        }
    }
}
