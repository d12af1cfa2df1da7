namespace MyBlocks.Chat
{
    /// <summary>
    /// What a command does, given the command, who runs it, the name it was typed as and the
    /// words after it.
    /// </summary>
    public delegate CommandExecutionResult ServerCommandCallback(ServerCommand command, CommandExecuter executer, string commandName, string[] args);

    /// <summary>
    /// A command that players run on the server by typing /key.
    /// </summary>
    public class ServerCommand
    {
        public ServerCommand(string key, string description, ServerCommandCallback callback)
        {
            Key = key;
            Description = description;
            Callback = callback;
        }

        public string Key { get; }
        public string Description { get; }
        public ServerCommandCallback Callback { get; }
    }
}
