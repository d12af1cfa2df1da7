namespace MyBlocks.Blocks
{
    /// <summary>
    /// A block that can face left or right.
    /// </summary>
    public interface IRotateHorizontal
    {
        HorizontalRotationHandler HorizontalRotationHandler { get; }
    }
}
