namespace MyBlocks.Blocks
{
    /// <summary>
    /// Handles the horizontal rotation of its block.
    /// </summary>
    public class HorizontalRotationHandler
    {
        public HorizontalRotationHandler(IRotateHorizontal block)
        {
            Block = block;
        }

        public IRotateHorizontal Block { get; }
    }
}
