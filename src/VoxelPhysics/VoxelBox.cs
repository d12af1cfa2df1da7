using UnityEngine;

namespace MyBlocks.VoxelPhysics
{
    /// <summary>
    /// A box in world units: its start point and its bounds around it.
    /// </summary>
    public struct VoxelBox
    {
        public VoxelBox(Vector2 startPoint, VoxelBounds bounds)
        {
            StartPoint = startPoint;
            Bounds = bounds;
        }

        public Vector2 StartPoint { get; }
        public VoxelBounds Bounds { get; }
    }
}
