using UnityEngine;

namespace MyBlocks.VoxelPhysics
{
    /// <summary>
    /// The velocity of a player's body, in units per second.
    /// </summary>
    public class VoxelRigidbody : MonoBehaviour
    {
        public Vector2 Velocity { get; private set; }

        public void SetVelocity(Vector2 velocity)
        {
            Velocity = velocity;
        }
    }
}
