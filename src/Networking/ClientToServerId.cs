namespace MyBlocks.Networking
{
    /// <summary>
    /// Ids of the messages clients send to the server.
    /// </summary>
    public enum ClientToServerId : ushort
    {
        Login,
        ChatMessage
    }
}
