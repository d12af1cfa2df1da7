namespace MyBlocks.VoxelPhysics
{
    /// <summary>
    /// A block that hears of the player colliders that overlap it, at each world tick.
    /// </summary>
    public interface ITrigger
    {
        void OnTriggerEnter(VoxelCollider collider);
        void OnTriggerStay(VoxelCollider collider);
        void OnTriggerExit(VoxelCollider collider);
    }
}
