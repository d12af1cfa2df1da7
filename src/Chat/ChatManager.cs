/*
 * Chat moves in two directions. A client writes its channel and text to the server. The server
 * checks that the sender has a ServerClient, hands "/" lines to CommandManager and fans other
 * lines out as six-field ChatMessage packets. Each client reads those packets back in the same
 * field order and raises ChatMessageReceived. Local lines from ClientShowChatMessage raise the
 * same event without touching the network, so UI code needs only one subscription.
 */
using System;
using System.Linq;
using MyBlocks.Networking;
using PhoenixLib.Localization;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;

namespace MyBlocks.Chat
{
    /// <summary>
    /// Carries chat between clients and the server. The server runs /commands, sends World lines to
    /// the sender's world, Global lines to everyone and hands PMs to the web service.
    /// </summary>
    public class ChatManager : Singleton<ChatManager>
    {
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<ChatMessage> ChatMessageReceived = _ => { };

        /// <summary>
        /// Local time as hours and minutes.
        /// </summary>
        public static string FormatTimestamp(DateTime timestamp)
        {
            // Timestamps here come from DateTime.UtcNow, so converting gives the viewer's clock:
            // 14:05 UTC shows as 16:05 at UTC+2.
            return timestamp.ToLocalTime().ToString("HH:mm");
        }

        public void ClientSendChatMessage(string message, Channel channel)
        {
            Message networkMessage = Message.Create(MessageSendMode.Reliable, ClientToServerId.ChatMessage);
            // Channel as an int, then the text; ServerHandleChatMessage reads them in this order.
            networkMessage.Add((int)channel);
            networkMessage.AddString(message);
            SingletonBehaviour<GameManager>.Instance.Client.Send(networkMessage);
        }

        /// <summary>
        /// Shows a local line on the World channel.
        /// </summary>
        public void ClientShowChatMessage(string message)
        {
            // Raised only on this client and never sent. It is marked custom and has no sender or
            // world.
            ChatMessageReceived(new ChatMessage(Channel.World, true, DateTime.UtcNow, null, null, message));
        }

        public void ServerSendChatMessage(ushort toClientId, ChatMessage chatMessage)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.ChatMessage);
            message.Add((int)chatMessage.Channel);
            // The bool goes as 1 or 0, and the reader treats only 1 as true. ToBinary keeps the
            // DateTime kind, so FromBinary restores UTC.
            message.Add(chatMessage.IsCustomMessage ? 1 : 0);
            message.Add(chatMessage.Timestamp.ToBinary());
            message.AddString(chatMessage.FromPlayerId);
            message.AddString(chatMessage.FromWorldId);
            message.AddString(chatMessage.Message);
            Server.Instance.Send(message, toClientId);
        }

        private void ServerReceiveChatMessage(ushort fromClientId, Channel channel, string text)
        {
            ServerClient sender = ServerClient.GetClient(fromClientId);
            // A client that has not finished login has no ServerClient yet, so its chat is
            // dropped.
            if (sender == null)
                return;

            if (text.StartsWith("/"))
            {
                // The slash is stripped, so "/" alone becomes an empty line and gets the unknown
                // reply. Results other than UnknownCommand send nothing back from here.
                if (CommandManager.Instance.Execute(text.Substring(1), new CommandExecuter(fromClientId)) == CommandExecutionResult.UnknownCommand)
                {
                    LocalizedString unknown = (LocalizedString)"command.unknown";
                    // The whole typed text, slash included, fills the COMMAND slot.
                    unknown.UpdateKeyValue("COMMAND", text);
                    ServerSendChatMessage(fromClientId, new ChatMessage(Channel.World, true, DateTime.UtcNow, null, null, unknown.ToString()));
                }
                return;
            }

            // Null when the sender is in no world.
            string worldId = sender.ActiveWorldHandler?.World?.WorldId;
            var chatMessage = new ChatMessage(channel, false, DateTime.UtcNow, sender.Username, worldId, text);
            switch (channel)
            {
                // A World line from a client with no world handler matches no case and is dropped,
                // as is any System line.
                case Channel.World when sender.ActiveWorldHandler != null:
                    foreach (ushort clientId in sender.ActiveWorldHandler.Clients)
                        ServerSendChatMessage(clientId, chatMessage);
                    break;
                case Channel.Global:
                    // ToList iterates a copy of the ids taken at this moment rather than the live
                    // dictionary.
                    foreach (ushort clientId in ServerClient.ServerClients.Keys.ToList())
                        ServerSendChatMessage(clientId, chatMessage);
                    break;
                case Channel.PM:
                    // Splits at the first space only: "bob hi there" gives recipient "bob" and
                    // text "hi there". A PM with no space is dropped.
                    string[] words = text.Split(' ', 2);
                    if (words.Length == 2)
                        sender.PrivateChatLog.ServerHandleClientMessageSent(sender.Username, words[0], words[1]);
                    break;
            }
        }

        [MessageHandler((ushort)ClientToServerId.ChatMessage)]
        private static void ServerHandleChatMessage(ushort fromClientId, Message message)
        {
            // Reads the channel and then the text, in the order ClientSendChatMessage wrote them.
            Instance.ServerReceiveChatMessage(fromClientId, (Channel)message.GetInt(), message.GetString());
        }

        [MessageHandler((ushort)ServerToClientId.ChatMessage)]
        private static void ClientHandleChatMessage(Message message)
        {
            // C# evaluates arguments left to right, so the six reads match the order
            // ServerSendChatMessage wrote them.
            Instance.ChatMessageReceived(new ChatMessage(
                (Channel)message.GetInt(),
                message.GetInt() == 1,
                DateTime.FromBinary(message.GetLong()),
                message.GetString(),
                message.GetString(),
                message.GetString()));
        }
    }
}
