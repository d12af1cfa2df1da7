using System.Collections.Generic;
using System.Linq;
using MyBlocks.Networking;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A player as a client sees it, spawned and despawned by the server's messages.
    /// </summary>
    public class Player : Entity
    {
        /// <summary>
        /// Panels sit this far behind the blocks.
        /// </summary>
        public const float PanelDepth = 1f;

        [SerializeField] private SharedPlayer _sharedPlayer;

        public static Dictionary<ushort, Player> Players { get; } = new Dictionary<ushort, Player>();

        public ushort Id { get; private set; }
        public string Username { get; private set; }
        public SharedPlayer SharedPlayer => _sharedPlayer;

        public static Player GetPlayerByName(string name)
        {
            return Players.Values.FirstOrDefault(player => player.Username == name);
        }

        /// <summary>
        /// The player of this process's client, or null before it has spawned.
        /// </summary>
        public static Player GetLocalPlayer()
        {
            return Client.IsClientConnected && Players.TryGetValue(Client.MyId, out Player player) ? player : null;
        }

        /// <summary>
        /// The centre of the block.
        /// </summary>
        public static Vector3 GetBlockPunchPosition(Vector2Int blockPosition)
        {
            return new Vector3(blockPosition.x + 0.5f, blockPosition.y + 0.5f);
        }

        /// <summary>
        /// The centre of the panel behind the block.
        /// </summary>
        public static Vector3 GetPanelPunchPosition(Vector2Int blockPosition)
        {
            return new Vector3(blockPosition.x + 0.5f, blockPosition.y + 0.5f, PanelDepth);
        }

        private void OnDestroy()
        {
            if (Players.TryGetValue(Id, out Player player) && player == this)
                Players.Remove(Id);
        }

        [MessageHandler((ushort)ServerToClientId.PlayerSpawn)]
        private static void ClientHandlePlayerSpawn(Message message)
        {
            ushort id = message.GetUShort();
            string username = message.GetString();
            int gameModeIndex = message.GetInt();
            var position = new Vector3(message.GetFloat(), message.GetFloat());

            Player player = Instantiate(SingletonBehaviour<GameManager>.Instance.PlayerPrefab, position, Quaternion.identity);
            player.Id = id;
            player.Username = username;
            player.name = "Player '" + username + "'";
            player.SharedPlayer.SetId(id);
            player.SharedPlayer.SetGameMode(GameModeManager.Instance.GetGameMode(gameModeIndex));
            Players[id] = player;
        }

        [MessageHandler((ushort)ServerToClientId.PlayerDespawn)]
        private static void ClientHandlePlayerDespawn(Message message)
        {
            if (Players.Remove(message.GetUShort(), out Player player))
                Destroy(player.gameObject);
        }
    }
}
