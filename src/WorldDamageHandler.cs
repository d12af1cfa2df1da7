using System;
using System.Collections.Generic;
using System.Linq;
using MyBlocks.Networking;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Counts the punches on the blocks and panels of its handler's world. Damage left alone for
    /// HealDelay seconds heals back at once.
    /// </summary>
    public class WorldDamageHandler
    {
        public const float HealDelay = 5f;

        public event Action<DamageData> BlockDamageUpdated = _ => { };
        public event Action<DamageData> PanelDamageUpdated = _ => { };
        public event Action<Vector2Int> BlockDamageReset = _ => { };
        public event Action<Vector2Int> PanelDamageReset = _ => { };

        public WorldHandler WorldHandler { get; private set; }
        public Dictionary<Vector2Int, DamageData> DamagedBlocks { get; } = new Dictionary<Vector2Int, DamageData>();
        public Dictionary<Vector2Int, DamageData> DamagedPanels { get; } = new Dictionary<Vector2Int, DamageData>();

        public void SetWorldHandler(WorldHandler worldHandler)
        {
            WorldHandler = worldHandler;
        }

        /// <summary>
        /// Heals the damage that nobody added to for HealDelay seconds.
        /// </summary>
        public void Update()
        {
            Heal(DamagedBlocks, BlockDamageReset);
            Heal(DamagedPanels, PanelDamageReset);
        }

        /// <summary>
        /// Adds one damage to a block that has hardness. Null for air, an unbreakable block or no
        /// world.
        /// </summary>
        public DamageData PlayerPunchBlock(ushort playerId, Vector2Int blockPosition)
        {
            BlockDefinition block = WorldHandler?.World?.GetBlockDefinition(blockPosition);
            if (block == null || block.Hardness <= 0)
                return null;

            DamageData damageData = Punch(DamagedBlocks, playerId, blockPosition);
            BlockDamageUpdated(damageData);

            // A block broken by this punch is gone, and so is its damage.
            if (WorldHandler.World.GetBlockDefinition(blockPosition) != block)
                Reset(DamagedBlocks, BlockDamageReset, blockPosition);

            return damageData;
        }

        /// <summary>
        /// Adds one damage to a panel that has hardness. Null for no panel, an unbreakable one or no
        /// world.
        /// </summary>
        public DamageData PlayerPunchPanel(ushort playerId, Vector2Int blockPosition)
        {
            Panel panel = WorldHandler?.World?.GetPanel(blockPosition);
            if (panel == null || panel.Hardness <= 0)
                return null;

            DamageData damageData = Punch(DamagedPanels, playerId, blockPosition);
            PanelDamageUpdated(damageData);

            if (WorldHandler.World.GetPanel(blockPosition) != panel)
                Reset(DamagedPanels, PanelDamageReset, blockPosition);

            return damageData;
        }

        private static DamageData Punch(Dictionary<Vector2Int, DamageData> damaged, ushort playerId, Vector2Int position)
        {
            if (!damaged.TryGetValue(position, out DamageData damageData))
                damaged[position] = damageData = new DamageData(position);

            damageData.AddDamage(playerId);
            return damageData;
        }

        private static void Heal(Dictionary<Vector2Int, DamageData> damaged, Action<Vector2Int> reset)
        {
            foreach (DamageData damageData in damaged.Values.Where(d => Time.time >= d.LastHitTime + HealDelay).ToList())
                Reset(damaged, reset, damageData.Position);
        }

        private static void Reset(Dictionary<Vector2Int, DamageData> damaged, Action<Vector2Int> reset, Vector2Int position)
        {
            damaged.Remove(position);
            reset(position);
        }

        /// <summary>
        /// The damage on one block or panel, and who hit it last.
        /// </summary>
        public class DamageData
        {
            public DamageData(Vector2Int position)
            {
                Position = position;
            }

            public Vector2Int Position { get; }
            public int Damage { get; private set; }
            public ushort LastHitPlayerId { get; private set; }
            public float LastHitTime { get; private set; }

            public void AddDamage(ushort playerId)
            {
                Damage++;
                LastHitPlayerId = playerId;
                LastHitTime = Time.time;
            }

            /// <summary>
            /// The last hitter's player, or null when it has left.
            /// </summary>
            public SharedPlayer GetLastHitPlayer()
            {
                return ServerClient.GetClient(LastHitPlayerId)?.SharedPlayer;
            }
        }
    }
}
