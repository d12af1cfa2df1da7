namespace MyBlocks.Chat
{
    /// <summary>
    /// Who runs a command: the client it came from.
    /// </summary>
    public class CommandExecuter
    {
        public CommandExecuter(ushort serverClientId)
        {
            ServerClientId = serverClientId;
        }

        public ushort ServerClientId { get; }
    }
}
