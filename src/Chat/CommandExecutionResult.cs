/*
 * What a command run returns; ChatManager answers UnknownCommand with a notice.
 */
namespace MyBlocks.Chat
{
    public enum CommandExecutionResult
    {
        Success,
        UnknownCommand
    }
}
