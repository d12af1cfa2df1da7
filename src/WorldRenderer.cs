using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Keeps one ChunkRendererCluster per chunk of the assigned world. Clusters are pooled so
    /// swapping worlds reuses game objects.
    /// </summary>
    public class WorldRenderer : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Loaded world
        /// </summary>
        public World World { get; private set; }
        private Stack<ChunkRendererCluster> _chunkRendererClusterPool = new Stack<ChunkRendererCluster>();

        private bool _isRendering = true;

        [SerializeField]
        private ChunkRendererCluster _chunkRendererClusterPrefab;

        /// <summary>
        /// Reference to all of the chunk renderer clusters which are related to individual chunks in the world.
        /// </summary>
        private ChunkRendererCluster[,] _chunkRendererClusters;
        
        #endregion

        private void OnDestroy()
        {
            // Releases the clusters so none keeps a chunk after this renderer is destroyed.
            SetWorld(null);
        }

        /// <summary>
        /// Assigns the new world and adjusts the number of chunk renderers.
        /// </summary>
        /// <param name="world">The new world that this WorldRenderer is assigned to.</param>
        public void SetWorld(World world)
        {
            if (World != null)
            {
                RemoveChunkRenderers();
            }

            World = world;
            name = "World Renderer (inactive)";
            
            if (World != null)
            {
                name = "World Renderer ['" + world.WorldId + "']";
                ReinitializeChunks();
            }
        }

        public void SetRendering(bool isRendering)
        {
            // The flag is stored even when no clusters exist, so clusters created later start with
            // it.
            _isRendering = isRendering;
            
            if (_chunkRendererClusters == null)
            {
                return;
            }
            
            for (int x = 0; x < _chunkRendererClusters.GetLength(0); x++)
            {
                for (int y = 0; y < _chunkRendererClusters.GetLength(1); y++)
                {
                    if (_chunkRendererClusters[x, y] != null)
                    {
                        _chunkRendererClusters[x, y].SetRendering(_isRendering);
                    }
                }
            }
        }

        /// <summary>
        /// Reinitializes all of the chunk renderers to satisfy the current loaded world.
        /// Allows of quickly swapping loaded worlds without constantly creating new gameobjects or components. 
        /// </summary>
        private void ReinitializeChunks()
        {
            if (World == null)
            {
                return;
            }

            //Remove all previous chunk renderers from the chunk renderers that were passed down to new chunk renderers.
            RemoveChunkRenderers();

            //Construct chunk renderers that match the world's chunk count.
            if (_chunkRendererClusters == null || _chunkRendererClusters.GetLength(0) != World.ChunkSize.x ||
                _chunkRendererClusters.GetLength(1) != World.ChunkSize.y)
            {
                _chunkRendererClusters = new ChunkRendererCluster[World.ChunkSize.x, World.ChunkSize.y];
            }

            for (int x = 0; x < World.ChunkSize.x; x++)
            {
                Chunk[] yChunks = World.Chunks[x];
                for (int y = 0; y < World.ChunkSize.y; y++)
                {
                    Chunk chunk = yChunks[y];
                    ChunkRendererCluster chunkRenderer = GetChunkRenderer();
                    // Chunks are placed 32 local units apart, so chunk (2, 1) sits at (64, 32).
                    chunkRenderer.transform.localPosition = new Vector3(x, y) * Chunk.Size;
                    chunkRenderer.name = $"Chunk [{x}, {y}]";
                    chunkRenderer.SetChunk(chunk);
                    chunkRenderer.SetRendering(_isRendering);

                    _chunkRendererClusters[x, y] = chunkRenderer;
                }
            }
        }

        /// <summary>
        /// Removes the chunk renderers that are being used by the previous world and places them inside of a pool which will be reused.
        /// </summary>
        private void RemoveChunkRenderers()
        {
            if (_chunkRendererClusters == null)
            {
                return;
            }

            for (int x = 0; x < _chunkRendererClusters.GetLength(0); x++)
            {
                for (int y = 0; y < _chunkRendererClusters.GetLength(1); y++)
                {
                    ChunkRendererCluster chunkRenderer = _chunkRendererClusters[x, y];
                    if (chunkRenderer == null)
                    {
                        continue;
                    }
                    
                    // The chunk is detached before pooling, so a pooled cluster never holds a
                    // chunk.
                    chunkRenderer.SetChunk(null);

                    chunkRenderer.gameObject.SetActive(false);
                    _chunkRendererClusterPool.Push(chunkRenderer);
                    _chunkRendererClusters[x, y] = null;
                }
            }
        }

        /// <summary>
        /// Returns a chunk renderer cluster taken from the pool, or instantiates a new one if the pool is empty.
        /// </summary>
        /// <returns></returns>
        private ChunkRendererCluster GetChunkRenderer()
        {
            ChunkRendererCluster chunkRenderer;

            if (_chunkRendererClusterPool.Count > 0)
            {
                chunkRenderer = _chunkRendererClusterPool.Pop();
                // Only pooled clusters need reactivating; new instances start in the prefab's
                // active state.
                chunkRenderer.gameObject.SetActive(true);
            }
            else
            {
                chunkRenderer = Instantiate(_chunkRendererClusterPrefab, transform);
            }

            return chunkRenderer;
        }
    }
}
