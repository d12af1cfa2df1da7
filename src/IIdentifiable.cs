namespace MyBlocks
{
    /// <summary>
    /// Something a registry holds: its identifier and its index in that registry.
    /// </summary>
    public interface IIdentifiable
    {
        Identifier Identifier { get; }
        int Index { get; }

        void SetIndex(int index);
    }
}
