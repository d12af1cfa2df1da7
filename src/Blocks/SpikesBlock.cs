/*
 * Kills the player whose collider enters the block. It looks up a ServerClient component on the
 * collider and sets that player dead; a collider without one, and any stay or exit, has no effect.
 */
using System;
using MyBlocks;
using MyBlocks.Blocks;
using MyBlocks.Networking;
using MyBlocks.VoxelPhysics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MyBlocks.Blocks
{
    public class SpikesBlock : FunctionalBlock, ITrigger
    {
        public SpikesBlock(BlockDefinition blockDefinition, Chunk chunk, Vector2Int blockPosition, BlockState state) : base(blockDefinition, chunk, blockPosition, state)
        {
        }

        public void OnTriggerEnter(VoxelCollider collider)
        {
            if (!collider.TryGetComponent(out ServerClient client))
                return;

            client.SharedPlayer.SetDead(true);
        }

        public void OnTriggerStay(VoxelCollider collider)
        {

        }

        public void OnTriggerExit(VoxelCollider collider)
        {

        }
    }
}
