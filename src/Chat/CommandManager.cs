using System.Collections.Generic;
using System.Linq;
using PhoenixLib.Utils;

namespace MyBlocks.Chat
{
    /// <summary>
    /// The server's commands, by lowercased key.
    /// </summary>
    public class CommandManager : Singleton<CommandManager>
    {
        private readonly Dictionary<string, ServerCommand> _commands = new Dictionary<string, ServerCommand>();

        /// <summary>
        /// A command registered again under the same key replaces the earlier one.
        /// </summary>
        public void Register(ServerCommand command)
        {
            _commands[command.Key.ToLower()] = command;
        }

        /// <summary>
        /// Runs "name args..." (typed without its slash) for the executer.
        /// </summary>
        public CommandExecutionResult Execute(string commandLine, CommandExecuter executer)
        {
            string[] words = commandLine.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !_commands.TryGetValue(words[0].ToLower(), out ServerCommand command))
                return CommandExecutionResult.UnknownCommand;

            return command.Callback(command, executer, words[0], words.Skip(1).ToArray());
        }
    }
}
