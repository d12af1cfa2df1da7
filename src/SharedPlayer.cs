using System;
using MyBlocks.Networking;
using MyBlocks.PlayerAsset;
using MyBlocks.VoxelPhysics;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Visuals;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// The player state that the server's player object and the clients' Player objects share: id,
    /// game mode, respawn point, death, ground and facing.
    /// </summary>
    public class SharedPlayer : MonoBehaviour
    {
        public const float RespawnDelay = 2f;

        /// <summary>
        /// Raised on the client when the server moves the local player's respawn point.
        /// </summary>
        public static event Action<Vector2Int> LocalPlayerCustomRespawnPositionChanged = _ => { };

        [SerializeField] private PlayerAnimator _playerAnimator;

        private float _deathTime;

        public ushort Id { get; private set; }
        public GameMode GameMode { get; private set; }
        /// <summary>
        /// The checkpoint the player respawns at; null for the world's spawn point.
        /// </summary>
        public Vector2Int? CustomRespawnPosition { get; private set; }
        public bool IsDead { get; private set; }
        public bool IsFacingRight { get; private set; } = true;
        public PlayerAnimator PlayerAnimator => _playerAnimator;
        public TransparencyController TransparencyController => GetComponent<TransparencyController>();
        /// <summary>
        /// The server's side of this player; null on clients.
        /// </summary>
        public ServerClient ServerPlayer => GetComponent<ServerClient>();

        /// <summary>
        /// True while the block under the player's feet is not air.
        /// </summary>
        public bool IsGrounded
        {
            get
            {
                World world = ServerPlayer != null ? ServerPlayer.ActiveWorldHandler?.World : World.ActiveWorld;
                var below = new Vector2Int(Mathf.FloorToInt(transform.position.x), Mathf.FloorToInt(transform.position.y - 0.05f));
                BlockDefinition block = world?.GetBlockDefinition(below);
                return block != null && block != BaseMod.BlockAir;
            }
        }

        private void Update()
        {
            VoxelRigidbody body = GetComponent<VoxelRigidbody>();
            if (body != null && body.Velocity.x != 0)
                IsFacingRight = body.Velocity.x > 0;

            if (IsDead && Time.time >= _deathTime + RespawnDelay)
                Respawn();
        }

        public void SetId(ushort id)
        {
            Id = id;
        }

        /// <summary>
        /// Leaves the old game mode, then enters the new one.
        /// </summary>
        public void SetGameMode(GameMode gameMode)
        {
            GameMode?.OnGameModeDisabled(this);
            GameMode = gameMode;
            GameMode?.OnGameModeEnabled(this);
        }

        /// <summary>
        /// On the server, also tells the player's client.
        /// </summary>
        public void SetCustomRespawnPosition(Vector2Int position)
        {
            CustomRespawnPosition = position;

            if (ServerPlayer != null)
            {
                Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.RespawnPoint);
                message.Add(position);
                Server.Instance.Send(message, Id);
            }
        }

        public void ResetCustomRespawn()
        {
            CustomRespawnPosition = null;
        }

        /// <summary>
        /// A dead player respawns after RespawnDelay seconds.
        /// </summary>
        public void SetDead(bool dead)
        {
            if (dead && !IsDead)
                _deathTime = Time.time;

            IsDead = dead;
        }

        /// <summary>
        /// Brings the player back at its checkpoint, or at its world's spawn point.
        /// </summary>
        public void Respawn()
        {
            IsDead = false;

            World world = ServerPlayer?.ActiveWorldHandler?.World;
            Vector2Int position = CustomRespawnPosition ?? world?.SpawnPoint ?? Vector2Int.zero;
            transform.position = new Vector3(position.x + 0.5f, position.y);
        }

        [MessageHandler((ushort)ServerToClientId.RespawnPoint)]
        private static void ClientHandleRespawnPoint(Message message)
        {
            LocalPlayerCustomRespawnPositionChanged(message.GetVector2Int());
        }
    }
}
