namespace MyBlocks.Chat
{
    /// <summary>
    /// The chat channels; World, the default, is where ChatUI starts.
    /// </summary>
    public enum Channel
    {
        World,
        PM,
        Global,
        System
    }
}
