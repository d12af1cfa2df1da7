using UnityEngine;

namespace MyBlocks.VoxelPhysics
{
    /// <summary>
    /// Corners of a box relative to its start point.
    /// </summary>
    public struct VoxelBounds
    {
        public VoxelBounds(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public Vector2 Min { get; }
        public Vector2 Max { get; }
    }
}
