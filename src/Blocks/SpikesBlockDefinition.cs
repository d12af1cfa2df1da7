/*
 * Defines the spikes block type and registers SpikesBlock as the functional block created for it.
 */
using MyBlocks;
using MyBlocks.Blocks;
using MyBlocks.Chat;
using MyBlocks.VoxelPhysics;
using UnityEngine;

namespace MyBlocks.Blocks
{
    public class SpikesBlockDefinition : BlockDefinition
    {
        public SpikesBlockDefinition(Identifier identifier) : base(identifier)
        {
            SetFunctionalBlockType(typeof(SpikesBlock));
        }
    }
}
