namespace MyBlocks
{
    /// <summary>
    /// What kind of thing a global resource is.
    /// </summary>
    public enum ResourceType
    {
        Currency,
        Material
    }
}
