namespace MyBlocks.Networking
{
    /// <summary>
    /// Ids of the messages the server sends to clients.
    /// </summary>
    public enum ServerToClientId : ushort
    {
        Emote,
        IdentifiableIdList,
        OwnerChange,
        BackgroundChange,
        BackPanelChange,
        BlockChange,
        BlockStateChange,
        BlockUpdate,
        WorldLogEntry,
        PlayerSpawn,
        PlayerDespawn,
        RespawnPoint,
        ChatMessage
    }
}
