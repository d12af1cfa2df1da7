using UnityEngine;

namespace MyBlocks.VoxelPhysics
{
    /// <summary>
    /// A player's box, from _min to _max around its transform's position.
    /// </summary>
    public class VoxelCollider : MonoBehaviour
    {
        [SerializeField] private Vector2 _min = new Vector2(-0.4f, 0f);
        [SerializeField] private Vector2 _max = new Vector2(0.4f, 1.8f);

        public VoxelBox GetVoxelBox()
        {
            return new VoxelBox(transform.position, new VoxelBounds(_min, _max));
        }
    }
}
