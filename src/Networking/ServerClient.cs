/*
 * Each verified client gets one object, built by GameManager's login. Setup registers it in the
 * static ServerClients map that server code looks clients up in, and OnDestroy removes that entry.
 * Update polls the private chat log on a fixed interval. Each message the log reports through
 * ChatMessageAdded is forwarded to this client as a PM chat line. The object also builds the spawn
 * and despawn messages that describe the player to other clients.
 */
using System.Collections.Generic;
using MyBlocks.Chat;
using MyBlocks.WebAPI;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks.Networking
{
    /// <summary>
    /// The server's object for a signed-in client: who it is, the world handler it is in and its
    /// private messages, which it checks every PrivateMessageCheckInterval seconds.
    /// </summary>
    public class ServerClient : MonoBehaviour
    {
        public const float PrivateMessageCheckInterval = 5f;

        /// <summary>
        /// MinValue makes the first check run at once, when the player joins.
        /// </summary>
        private float _lastPrivateMessageCheckTime = float.MinValue;

        /// <summary>
        /// Shared by all instances and keyed by network client id.
        /// </summary>
        public static Dictionary<ushort, ServerClient> ServerClients { get; } = new Dictionary<ushort, ServerClient>();

        public ushort Id { get; private set; }
        public string Username { get; private set; }
        public string RequestedGameModeId { get; private set; }
        public WorldHandler ActiveWorldHandler { get; private set; }
        public ServerPlayerPrivateChatLog PrivateChatLog { get; private set; }
        public SharedPlayer SharedPlayer => GetComponent<SharedPlayer>();

        public static ServerClient GetClient(ushort clientId)
        {
            return ServerClients.TryGetValue(clientId, out ServerClient serverClient) ? serverClient : null;
        }

        /// <summary>
        /// Registers the client under its id, in the default game mode.
        /// </summary>
        public void Setup(ushort id, string username, string requestedGameModeId)
        {
            Id = id;
            Username = username;
            RequestedGameModeId = requestedGameModeId;
            name = "Server Client '" + username + "'";
            // Replaces any earlier entry under the same id.
            ServerClients[id] = this;

            SharedPlayer.SetId(id);
            // Every client starts in the default mode; RequestedGameModeId is only stored here.
            SharedPlayer.SetGameMode(BaseMod.GameModeDefault);

            PrivateChatLog = new ServerPlayerPrivateChatLog(username);
            PrivateChatLog.ChatMessageAdded += OnPrivateMessageAdded;
        }

        public void SetActiveWorldHandler(WorldHandler worldHandler)
        {
            ActiveWorldHandler = worldHandler;
        }

        /// <summary>
        /// Id, username, game mode index and position.
        /// </summary>
        public Message GetSpawnMessage()
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.PlayerSpawn);
            message.Add(Id);
            message.AddString(Username);
            // Fields must stay in the order ClientHandlePlayerSpawn reads them. The game mode goes
            // as its registry index, and z is not sent.
            message.Add(SharedPlayer.GameMode.Index);
            message.Add(transform.position.x);
            message.Add(transform.position.y);
            return message;
        }

        public Message GetDespawnMessage()
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.PlayerDespawn);
            message.Add(Id);
            return message;
        }

        private void Update()
        {
            // With the last check at 10.0, the next one runs once Time.time reaches 15.0. Nothing
            // runs before Setup creates the log.
            if (PrivateChatLog == null || Time.time < _lastPrivateMessageCheckTime + PrivateMessageCheckInterval)
                return;

            _lastPrivateMessageCheckTime = Time.time;
            PrivateChatLog.CheckForNewReceivedMessages();
        }

        private void OnDestroy()
        {
            // Removes the entry only while it still points here, so a newer object registered
            // under the same id keeps its place.
            if (GetClient(Id) == this)
                ServerClients.Remove(Id);
        }

        private void OnPrivateMessageAdded(APIChatMessage chatMessage)
        {
            // The sender comes from the web message. FromWorldId stays null, since PMs belong to
            // no world.
            ChatManager.Instance.ServerSendChatMessage(Id, new ChatMessage(Channel.PM, false, chatMessage.Timestamp, chatMessage.Sender, null, chatMessage.Message));
        }
    }
}
