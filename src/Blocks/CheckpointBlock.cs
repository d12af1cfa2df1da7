/*
 * A trigger block that stores its position as the respawn point of the client whose collider
 * enters it, but only while a server runs. When broken, it clears that respawn point for every
 * client in the breaking player's world whose respawn matches this block. Separately, each
 * instance follows the local player's custom respawn position through a static event, set up in
 * the constructor and removed in Dispose, and flips IsActive to match.
 */
using MyBlocks.Networking;
using MyBlocks.VoxelPhysics;
using PhoenixLib.RiptideNetworking;
using UnityEngine;

namespace MyBlocks.Blocks
{
    public class CheckpointBlock : FunctionalBlock, ITrigger, IRotateHorizontal
    {
        public bool IsActive { get; private set; }

        public HorizontalRotationHandler HorizontalRotationHandler { get; private set; }

        public CheckpointBlock(BlockDefinition blockDefinition, Chunk chunk, Vector2Int blockPosition, BlockState state) : base(blockDefinition, chunk, blockPosition, state)
        {
            HorizontalRotationHandler = new HorizontalRotationHandler(this);
            SharedPlayer.LocalPlayerCustomRespawnPositionChanged += OnLocalPlayerCustomSpawnPositionChanged;
        }

        public override void Dispose()
        {
            SharedPlayer.LocalPlayerCustomRespawnPositionChanged -= OnLocalPlayerCustomSpawnPositionChanged;
            base.Dispose();
        }

        public override void OnPlayerBreak(SharedPlayer player)
        {
            base.OnPlayerBreak(player);

            // Clearing runs only when the breaking player has a ServerPlayer. Any client whose
            // respawn equals this block's position is reset, so none keeps a respawn point at a
            // block that no longer exists.
            if (player.ServerPlayer != null)
            {
                foreach (ushort clientID in player.ServerPlayer.ActiveWorldHandler.Clients)
                {
                    var serverClient = ServerClient.GetClient(clientID);

                    if (serverClient.SharedPlayer.CustomRespawnPosition == this.BlockPosition)
                    {
                        serverClient.SharedPlayer.ResetCustomRespawn();
                    }
                }
            }
        }

        public void OnTriggerEnter(VoxelCollider collider)
        {
            // Respawn points are written only while a server runs. Otherwise the trigger returns
            // at once, as it also does for colliders without a ServerClient component.
            if (!Server.IsRunning)
                return;

            if (!collider.TryGetComponent(out ServerClient serverClient))
                return;

            serverClient.SharedPlayer.SetCustomRespawnPosition(this.BlockPosition);
        }

        public void OnTriggerStay(VoxelCollider collider)
        {

        }

        public void OnTriggerExit(VoxelCollider collider)
        {

        }

        private void OnLocalPlayerCustomSpawnPositionChanged(Vector2Int customSpawnPosition)
        {
            bool shouldBeActive = customSpawnPosition == this.BlockPosition;

            // The block is redrawn only when IsActive actually flips. Any checkpoint whose state
            // is unchanged skips UpdateBlock each time the local respawn position changes.
            if (IsActive == shouldBeActive)
                return;

            IsActive = shouldBeActive;
            UpdateBlock(false);
        }
    }
}
