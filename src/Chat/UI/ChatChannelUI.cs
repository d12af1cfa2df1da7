/*
 * Displays one chat channel. Each instance is configured with a Channel and a ChatLog, ignores
 * messages for other channels, fills a localized template for the message kind and appends the
 * text to its log. World chat also shows a speech bubble over the sender when a player with that
 * name exists. When the active world changes, the World and System logs are cleared. The System
 * channel then replays the new world's stored entries and follows that world's log for new ones.
 */
using PhoenixLib.Localization;
using MyBlocks.Networking;
using PhoenixLib.Utils;
using UnityEngine;
using MyBlocks.WebAPI;
using TMPro;

namespace MyBlocks.Chat.UI
{
    public class ChatChannelUI : MonoBehaviour
    {
        [SerializeField] private Channel _channel;
        [SerializeField] private ChatLog _chatLog;

        private World _currentWorld;
        /// <summary>
        /// Templates are created once in Awake and reused. Each Add method sets the keys it needs
        /// and then renders the string.
        /// </summary>
        private LocalizedString _messageTextString;
        private LocalizedString _messagePrivateSentTextString;
        private LocalizedString _messagePrivateReceivedTextString;
        private LocalizedString _messageGlobalTextString;
        private LocalizedString _messageSystemTextString;
        private LocalizedString _messageCustomTextString;

        public Channel Channel => _channel;
        public ChatLog Log => _chatLog;

        private void Awake()
        {
            _messageTextString = new LocalizedString("chat.message.format");
            _messagePrivateSentTextString = new LocalizedString("chat.message.pm_sent.format");
            _messagePrivateReceivedTextString = new LocalizedString("chat.message.pm_received.format");
            _messageGlobalTextString = new LocalizedString("chat.message.global.format");
            _messageSystemTextString = new LocalizedString("chat.message.system.format");
            _messageCustomTextString = new LocalizedString("chat.message.custom.format");
        }

        private void OnEnable()
        {
            ChatManager.Instance.ChatMessageReceived += OnChatMessageReceived;
            WorldManager.ActiveWorldChanged += OnActiveWorldChanged;
            // Called directly so a channel enabled after a world is already active still syncs to
            // it. Because of the early return in OnActiveWorldChanged, passing the same world
            // again changes nothing.
            OnActiveWorldChanged(World.ActiveWorld);

        }

        private void OnDisable()
        {
            ChatManager.Instance.ChatMessageReceived -= OnChatMessageReceived;
            WorldManager.ActiveWorldChanged -= OnActiveWorldChanged;
        }

        private void OnDestroy()
        {
            // The system handler stays on the world log while disabled, and comes off it here.
            if (_currentWorld != null && this.Channel == Channel.System)
            {
                _currentWorld.WorldLog.LogMessageAdded -= AddSystemMessage;
            }
        }

        private void OnChatMessageReceived(ChatMessage chatMessage)
        {
            if (chatMessage.Channel != _channel)
                return;

            // Custom messages use their own template regardless of channel, but only after passing
            // the channel filter above.
            if (chatMessage.IsCustomMessage)
            {
                AddCustomMessage(chatMessage);
                return;
            }

            switch (chatMessage.Channel)
            {
                case Channel.World:
                    AddPlayerGeneralMessage(chatMessage);
                    break;
                case Channel.PM:
                    AddPrivateMessage(chatMessage);
                    break;
                case Channel.Global:
                    AddGlobalMessage(chatMessage);
                    break;
                case Channel.System:
                    AddSystemMessage(chatMessage);
                    break;
                default:
                    break;
            }
        }

        private void AddPlayerGeneralMessage(ChatMessage chatMessage)
        {
            _messageTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
            _messageTextString.UpdateKeyValue("PLAYER", chatMessage.FromPlayerId);
            _messageTextString.UpdateKeyValue("WORLD", chatMessage.FromWorldId);
            _messageTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
            string formattedString = _messageTextString.ToString();

            // The bubble is optional: nothing is shown if no SpeechBubbleManager exists or no
            // player matches the sender id by name. The log entry is added either way.
            if (SingletonBehaviour<SpeechBubbleManager>.Instance != null)
            {
                Player player = Player.GetPlayerByName(chatMessage.FromPlayerId);

                if (player != null)
                {
                    // The bubble sits 1.7 units above the player's transform and is hidden after 5
                    // seconds.
                    SingletonBehaviour<SpeechBubbleManager>.Instance.ShowSpeechBubble(chatMessage.Message, player.transform, new Vector3(0.0f, 1.7f, 0.0f), 5);
                }
            }

            _chatLog?.AddMessage(formattedString);
        }

        private void AddPrivateMessage(ChatMessage chatMessage)
        {
            // A PM whose sender equals the logged-in API username uses the sent template; any
            // other sender uses the received template.
            if (chatMessage.FromPlayerId == Singleton<APIClient>.Instance.Username)
            {
                _messagePrivateSentTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
                _messagePrivateSentTextString.UpdateKeyValue("PLAYER", chatMessage.FromPlayerId);
                _messagePrivateSentTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
                string formattedString = _messagePrivateSentTextString.ToString();
                _chatLog?.AddMessage(formattedString);

            }
            else
            {
                _messagePrivateReceivedTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
                _messagePrivateReceivedTextString.UpdateKeyValue("PLAYER", chatMessage.FromPlayerId);
                _messagePrivateReceivedTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
                string formattedString = _messagePrivateReceivedTextString.ToString();
                _chatLog?.AddMessage(formattedString);
            }
        }

        private void AddGlobalMessage(ChatMessage chatMessage)
        {
            _messageGlobalTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
            _messageGlobalTextString.UpdateKeyValue("PLAYER", chatMessage.FromPlayerId);
            _messageGlobalTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
            string formattedString = _messageGlobalTextString.ToString();
            _chatLog?.AddMessage(formattedString);
        }

        private void AddSystemMessage(ChatMessage chatMessage)
        {
            _messageSystemTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
            _messageSystemTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
            string formattedString = _messageSystemTextString.ToString();
            _chatLog?.AddMessage(formattedString);
        }

        /// <summary>
        /// This overload takes entries from the world's own log. It is used both to replay history
        /// and as the LogMessageAdded handler, and it shares the system template with the
        /// ChatMessage overload.
        /// </summary>
        private void AddSystemMessage(WorldChatLogEntry logEntry)
        {
            _messageSystemTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(logEntry.Timestamp));
            _messageSystemTextString.UpdateKeyValue("MESSAGE", logEntry.Message);
            string formattedString = _messageSystemTextString.ToString();
            _chatLog?.AddMessage(formattedString);
        }

        private void AddCustomMessage(ChatMessage chatMessage)
        {
            _messageCustomTextString.UpdateKeyValue("TIME", ChatManager.FormatTimestamp(chatMessage.Timestamp));
            _messageCustomTextString.UpdateKeyValue("MESSAGE", chatMessage.Message);
            string formattedString = _messageCustomTextString.ToString();
            _chatLog?.AddMessage(formattedString);
        }

        private void OnActiveWorldChanged(World world)
        {
            // Returning early for the current world means re-enabling the component neither clears
            // nor replays the log.
            if (_currentWorld == world)
                return;

            // The old world is unhooked before switching. Only the System channel ever subscribes,
            // so other channels skip this.
            if (_currentWorld != null && this.Channel == Channel.System)
            {
                _currentWorld.WorldLog.LogMessageAdded -= AddSystemMessage;
            }

            // PM and Global logs keep their content across worlds; only the World and System logs
            // are cleared.
            switch (_channel)
            {
                case Channel.World:
                    Log.Clear();
                    break;
                case Channel.System:
                    Log.Clear();
                    // The stored entries are replayed in order, so the System log shows the new
                    // world's history first. A null world leaves the log empty.
                    if (world != null)
                        foreach (var logEntry in world.WorldLog.LogMessages)
                        {
                            AddSystemMessage(logEntry);
                        }

                    break;
                default:
                    break;
            }

            _currentWorld = world;

            // Subscribing after the replay means entries already stored are shown by the replay
            // and later ones by this handler.
            if (_currentWorld != null && this.Channel == Channel.System)
            {
                _currentWorld.WorldLog.LogMessageAdded += AddSystemMessage;
            }
        }
    }
}
