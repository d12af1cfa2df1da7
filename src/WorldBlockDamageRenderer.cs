/*
 * Shows damage overlays for blocks and panels by listening to the four events of a
 * WorldDamageHandler and keeping one pooled BlockDamageRenderer per damaged position. Blocks and
 * panels are tracked in separate dictionaries keyed by position, so a block and a panel at the
 * same position each get their own renderer, while both draw from one shared pool.
 * SetDamageHandler swaps the event subscriptions and rebuilds from the handler's DamagedBlocks and
 * DamagedPanels. SetRendering(false) returns every active renderer to the pool, and damage updates
 * are ignored until rendering is switched back on, which redraws everything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyBlocks
{
    public class WorldBlockDamageRenderer : MonoBehaviour
    {
        /// <summary>
        /// A renderer sits here, keyed by its block position, exactly while it is active and
        /// showing block damage.
        /// </summary>
        private Dictionary<Vector2Int, BlockDamageRenderer> _activeBlockDamageRenderers
            = new Dictionary<Vector2Int, BlockDamageRenderer>();

        /// <summary>
        /// Kept apart from the block map so that block and panel damage at the same position do not
        /// overwrite each other.
        /// </summary>
        private Dictionary<Vector2Int, BlockDamageRenderer> _activePanelDamageRenderers
            = new Dictionary<Vector2Int, BlockDamageRenderer>();

        /// <summary>
        /// Inactive renderers shared by blocks and panels; every renderer is deactivated before it
        /// is pushed here, and GetDamageRenderer pops from it.
        /// </summary>
        private Stack<BlockDamageRenderer> _damageRendererPool
            = new Stack<BlockDamageRenderer>();

        [SerializeField]
        private BlockDamageRenderer _damageRendererPrefab;

        [SerializeField]
        private string[] _damageTextureIds;
        /// <summary>
        /// Static, so it is shared by all instances and filled from the serialized array of
        /// whichever instance wakes first.
        /// </summary>
        public static string[] DamageTextureIds { get; private set; }

        public WorldDamageHandler DamageHandler { get; private set; }

        public bool IsRendering { get; private set; } = true;

        private void Awake()
        {
            // Once filled the property stays non-null, so later instances keep the first
            // instance's ids instead of their own.
            if (DamageTextureIds == null)
            {
                // Copies element by element into a new array, so the static array is separate from
                // the serialized field.
                DamageTextureIds = new string[_damageTextureIds.Length];
                for (int i = 0; i < _damageTextureIds.Length; i++) 
                    DamageTextureIds[i] = _damageTextureIds[i];
            }
        }
        
        public void SetDamageHandler(WorldDamageHandler damageHandler)
        {
            // Unsubscribing first stops the previous handler's events from still driving this
            // renderer after the swap.
            if (DamageHandler != null)
            {
                DamageHandler.BlockDamageUpdated -= OnBlockDamageUpdated;
                DamageHandler.BlockDamageReset -= OnBlockDamageReset;
                DamageHandler.PanelDamageUpdated -= OnPanelDamageUpdated;
                DamageHandler.PanelDamageReset -= OnPanelDamageReset;
            }
            
            DamageHandler = damageHandler;

            if (DamageHandler != null)
            {
                DamageHandler.BlockDamageUpdated += OnBlockDamageUpdated;
                DamageHandler.BlockDamageReset += OnBlockDamageReset;
                DamageHandler.PanelDamageUpdated += OnPanelDamageUpdated;
                DamageHandler.PanelDamageReset += OnPanelDamageReset;
            }
            
            // Runs even when the new handler is null, so the old handler's overlays are always
            // cleared.
            RedrawAll();
        }

        public void SetRendering(bool rendering)
        {
            // Skipping an unchanged value avoids a needless clear and full redraw.
            if (IsRendering == rendering)
            {
                return;
            }

            IsRendering = rendering;

            if (!IsRendering)
            {
                Clear();
                return;
            }

            RedrawAll();
        }

        /// <summary>
        /// Only pools renderers; it leaves the handler and its damage data untouched, so RedrawAll
        /// can rebuild from them.
        /// </summary>
        private void Clear()
        {
            foreach (BlockDamageRenderer blockDamageRenderer in _activeBlockDamageRenderers.Values)
            {
                blockDamageRenderer.gameObject.SetActive(false);
                _damageRendererPool.Push(blockDamageRenderer);
            }

            _activeBlockDamageRenderers.Clear();
            
            foreach (BlockDamageRenderer panelDamageRenderer in _activePanelDamageRenderers.Values)
            {
                panelDamageRenderer.gameObject.SetActive(false);
                _damageRendererPool.Push(panelDamageRenderer);
            }

            _activePanelDamageRenderers.Clear();
        }

        private void RedrawAll()
        {
            // Clearing first drops positions the handler no longer holds and makes every renderer
            // below be recreated with a fresh block or panel.
            Clear();

            if (IsRendering && DamageHandler != null)
            {
                foreach (WorldDamageHandler.DamageData damagedBlockData in DamageHandler.DamagedBlocks.Values)
                {
                    SetBlockDamageData(damagedBlockData);
                }
                
                foreach (WorldDamageHandler.DamageData damagedPanelData in DamageHandler.DamagedPanels.Values)
                {
                    SetPanelDamageData(damagedPanelData);
                }
            }
        }

        /// <summary>
        /// Returns null and draws nothing while rendering is off; RedrawAll catches up when it is
        /// turned back on.
        /// </summary>
        private BlockDamageRenderer SetBlockDamageData(WorldDamageHandler.DamageData damagedBlockData)
        {
            if (!IsRendering)
            {
                return null;
            }

            BlockDamageRenderer blockDamageRenderer = GetExistingBlockDamageRenderer(damagedBlockData.Position);

            // Only a newly created renderer receives its block definition; an existing one only
            // has its damage updated, so the block is read once, when damage first appears.
            if (blockDamageRenderer == null)
            {
                blockDamageRenderer = GetOrCreateBlockDamageRenderer(damagedBlockData.Position);
                // If the handler has no WorldHandler or World, the null-conditional chain passes
                // null to SetBlock.
                BlockDefinition blockDefinition = DamageHandler.WorldHandler?.World?.GetBlockDefinition(damagedBlockData.Position);
                blockDamageRenderer.SetBlock(blockDefinition);
            }

            blockDamageRenderer.SetDamage(damagedBlockData.Damage);

            return blockDamageRenderer;
        }

        /// <summary>
        /// A miss takes a renderer from the pool, places it, activates it and registers it under
        /// the position.
        /// </summary>
        private BlockDamageRenderer GetOrCreateBlockDamageRenderer(Vector2Int blockPosition)
        {
            if (!_activeBlockDamageRenderers.TryGetValue(blockPosition, out BlockDamageRenderer damageRenderer))
            {
                damageRenderer = GetDamageRenderer();
                damageRenderer.SetPosition(blockPosition);
                damageRenderer.gameObject.SetActive(true);
                _activeBlockDamageRenderers[blockPosition] = damageRenderer;
            }

            return damageRenderer;
        }

        private BlockDamageRenderer GetExistingBlockDamageRenderer(Vector2Int blockPosition)
        {
            if (!_activeBlockDamageRenderers.TryGetValue(blockPosition, out BlockDamageRenderer damageRenderer))
            {
                return null;
            }

            return damageRenderer;
        }

        private BlockDamageRenderer SetPanelDamageData(WorldDamageHandler.DamageData damagedPanelData)
        {
            if (!IsRendering)
            {
                return null;
            }

            BlockDamageRenderer blockDamageRenderer = GetExistingPanelDamageRenderer(damagedPanelData.Position);

            if (blockDamageRenderer == null)
            {
                // At this point the lookup has just missed, so this call always creates a
                // renderer.
                blockDamageRenderer = GetOrCreatePanelDamageRenderer(damagedPanelData.Position);
                Panel panel = DamageHandler.WorldHandler?.World?.GetPanel(damagedPanelData.Position);
                blockDamageRenderer.SetPanel(panel);
            }

            blockDamageRenderer.SetDamage(damagedPanelData.Damage);

            return blockDamageRenderer;
        }

        private BlockDamageRenderer GetOrCreatePanelDamageRenderer(Vector2Int blockPosition)
        {
            if (!_activePanelDamageRenderers.TryGetValue(blockPosition, out BlockDamageRenderer damageRenderer))
            {
                damageRenderer = GetDamageRenderer();
                damageRenderer.SetPosition(blockPosition);
                damageRenderer.gameObject.SetActive(true);
                _activePanelDamageRenderers[blockPosition] = damageRenderer;
            }

            return damageRenderer;
        }

        private BlockDamageRenderer GetExistingPanelDamageRenderer(Vector2Int blockPosition)
        {
            if (!_activePanelDamageRenderers.TryGetValue(blockPosition, out BlockDamageRenderer damageRenderer))
            {
                return null;
            }

            return damageRenderer;
        }

        /// <summary>
        /// A popped renderer is returned still inactive; callers activate it after setting its
        /// position.
        /// </summary>
        private BlockDamageRenderer GetDamageRenderer()
        {
            BlockDamageRenderer blockDamageRenderer;

            if (_damageRendererPool.Count > 0)
            {
                blockDamageRenderer = _damageRendererPool.Pop();
            }
            else
            {
                blockDamageRenderer = Instantiate(_damageRendererPrefab, transform);
                // Only new instances get this local position; pooled renderers keep whatever
                // transform they last had.
                blockDamageRenderer.transform.localPosition = new Vector3(-1, -1, 0);
            }

            return blockDamageRenderer;
        }

        private void OnBlockDamageUpdated(WorldDamageHandler.DamageData damagedBlockData)
        {
            SetBlockDamageData(damagedBlockData);
        }

        private void OnBlockDamageReset(Vector2Int blockPosition)
        {
            // A reset for a position with no renderer, such as while rendering is off, is ignored.
            BlockDamageRenderer blockDamageRenderer = GetExistingBlockDamageRenderer(blockPosition);
            
            if (blockDamageRenderer == null)
            {
                return;
            }
            
            blockDamageRenderer.gameObject.SetActive(false);
            // Removing the entry before pooling keeps each renderer in exactly one place, either a
            // map or the pool.
            _activeBlockDamageRenderers.Remove(blockPosition);
            _damageRendererPool.Push(blockDamageRenderer);
        }

        private void OnPanelDamageUpdated(WorldDamageHandler.DamageData damagedPanelData)
        {
            SetPanelDamageData(damagedPanelData);
        }
        
        private void OnPanelDamageReset(Vector2Int blockPosition)
        {
            BlockDamageRenderer blockDamageRenderer = GetExistingPanelDamageRenderer(blockPosition);
            
            // Mirrors the block reset, but works on the panel map only, so block damage at this
            // position stays shown.
            if (blockDamageRenderer == null)
            {
                return;
            }
            
            blockDamageRenderer.gameObject.SetActive(false);
            _activePanelDamageRenderers.Remove(blockPosition);
            _damageRendererPool.Push(blockDamageRenderer);
        }
    }
}
