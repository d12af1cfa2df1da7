using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Renders one chunk of the world while rendering is on.
    /// </summary>
    public class ChunkRendererCluster : MonoBehaviour
    {
        public Chunk Chunk { get; private set; }
        public bool IsRendering { get; private set; }

        public void SetChunk(Chunk chunk)
        {
            Chunk = chunk;
        }

        public void SetRendering(bool isRendering)
        {
            IsRendering = isRendering;
        }
    }
}
