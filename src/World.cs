/*
 * Stores a world's blocks and panels in a grid of chunks, each Chunk.Size cells square, found by
 * dividing a world position by Chunk.Size and taking the remainder for the cell. The setters
 * replace cell data and raise the matching event, and SetBlock also disposes of the old functional
 * block and builds the new one. Players on the server are listed together with the trigger cells
 * they overlapped at the last Tick, and their position and respawn point are kept by username when
 * they leave. SerializeWorldToJson writes a palette-indexed WorldSave, and
 * DeserializeWorldFromJson rebuilds a world cell by cell through SetBlock and SetPanel, so
 * functional blocks are created again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBlocks.Blocks;
using MyBlocks.Networking;
using MyBlocks.VoxelPhysics;
using Newtonsoft.Json;
using PhoenixLib.Localization;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A world of blocks and back panels in chunks, with its owner, background, spawn point, log and
    /// the saved state of the players who were in it. Every change raises its event.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Keyed by username. It is not readonly because DeserializeWorldFromJson replaces it in
        /// its object initializer, and SerializeWorldToJson writes this same dictionary as Players.
        /// </summary>
        private Dictionary<string, SavedPlayer> _savedPlayers = new Dictionary<string, SavedPlayer>();
        private readonly List<ServerClient> _serverPlayers = new List<ServerClient>();
        /// <summary>
        /// Tick reads this with the indexer for each player in _serverPlayers, so AddServerPlayer
        /// and RemoveServerPlayer add and remove entries in step with that list.
        /// </summary>
        private readonly Dictionary<ServerClient, HashSet<Vector2Int>> _touchedTriggers = new Dictionary<ServerClient, HashSet<Vector2Int>>();

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<string> OwnerChanged = _ => { };
        public event Action<string> BackgroundChanged = _ => { };
        public event Action<Vector2Int, Panel> PanelChanged = (_, _) => { };
        public event Action<Vector2Int, BlockDefinition, BlockState> BlockChanged = (_, _, _) => { };
        public event Action<Vector2Int, BlockDefinition, BlockState> BlockStateChanged = (_, _, _) => { };
        public event Action<Vector2Int, BlockData> BlockUpdated = (_, _) => { };

        /// <summary>
        /// A world of size blocks, all air with no panel.
        /// </summary>
        public World(string worldId, Vector2Int size)
        {
            WorldId = worldId;
            Size = size;
            // Rounds up. If Chunk.Size were 16, a width of 40 would give (40 + 15) / 16 = 3
            // chunks, and the last chunk would reach past the world's edge.
            ChunkSize = new Vector2Int((size.x + Chunk.Size - 1) / Chunk.Size, (size.y + Chunk.Size - 1) / Chunk.Size);
            Chunks = new Chunk[ChunkSize.x][];

            for (int x = 0; x < ChunkSize.x; x++)
            {
                Chunks[x] = new Chunk[ChunkSize.y];
                for (int y = 0; y < ChunkSize.y; y++)
                {
                    Chunk chunk = Chunks[x][y] = new Chunk(this, new Vector2Int(x, y));
                    for (int i = 0; i < Chunk.Size; i++)
                    {
                        for (int j = 0; j < Chunk.Size; j++)
                        {
                            // Every cell of every chunk is filled, including the cells past Size
                            // in an edge chunk, so a chunk lookup never finds a null entry.
                            chunk.Blocks[i, j] = new BlockData(BaseMod.BlockAir, null, null);
                            chunk.Panels[i, j] = new PanelData(BaseMod.PanelNone);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The world of the local client, another name of WorldManager's.
        /// </summary>
        public static World ActiveWorld => WorldManager.Instance?.ActiveWorld;

        public string WorldId { get; }
        /// <summary>
        /// Size in blocks.
        /// </summary>
        public Vector2Int Size { get; }
        /// <summary>
        /// Number of chunks along x and y.
        /// </summary>
        public Vector2Int ChunkSize { get; }
        public Chunk[][] Chunks { get; }
        public string Owner { get; private set; }
        public string BackgroundId { get; private set; }
        public Vector2Int SpawnPoint { get; private set; }
        public WorldLog WorldLog { get; private set; } = new WorldLog();

        public void SetOwner(string owner)
        {
            Owner = owner;
            OwnerChanged(owner);
        }

        public void SetBackground(string backgroundId)
        {
            BackgroundId = backgroundId;
            BackgroundChanged(backgroundId);
        }

        public void SetSpawnPoint(Vector2Int spawnPoint)
        {
            SpawnPoint = spawnPoint;
        }

        /// <summary>
        /// Null outside the world.
        /// </summary>
        public BlockData GetBlockData(Vector2Int position)
        {
            // IsInside comes first because the division and remainder only map non-negative
            // positions. With a Chunk.Size of 16, position (35, 4) is cell (3, 4) of chunk (2, 0).
            return IsInside(position) ? GetChunk(position).Blocks[position.x % Chunk.Size, position.y % Chunk.Size] : null;
        }

        public BlockDefinition GetBlockDefinition(Vector2Int position) => GetBlockData(position)?.Block;

        public PanelData GetPanelData(Vector2Int position)
        {
            return IsInside(position) ? GetChunk(position).Panels[position.x % Chunk.Size, position.y % Chunk.Size] : null;
        }

        public Panel GetPanel(Vector2Int position) => GetPanelData(position)?.Panel;

        /// <summary>
        /// Places a block, disposing of the functional block it replaces and making one when the new
        /// type has a functional block type.
        /// </summary>
        public void SetBlock(Vector2Int position, BlockDefinition block, BlockState state = null)
        {
            // There is no IsInside check here, so the caller must pass a position inside the
            // world.
            Chunk chunk = GetChunk(position);
            // The old functional block is disposed of even when the new block is of the same type.
            chunk.Blocks[position.x % Chunk.Size, position.y % Chunk.Size].FunctionalBlock?.Dispose();

            // The instance is made by reflection, so the type needs a constructor that takes a
            // BlockDefinition, a Chunk, a Vector2Int and a BlockState in that order.
            FunctionalBlock functionalBlock = block.FunctionalBlockType == null
                ? null
                : (FunctionalBlock)Activator.CreateInstance(block.FunctionalBlockType, block, chunk, position, state);
            chunk.Blocks[position.x % Chunk.Size, position.y % Chunk.Size] = new BlockData(block, state, functionalBlock);

            BlockChanged(position, block, state);
        }

        public void SetBlockState(Vector2Int position, BlockState state)
        {
            // Outside the world GetBlockData returns null, so the next line throws. The state
            // changes on the existing BlockData, and its functional block is kept.
            BlockData blockData = GetBlockData(position);
            blockData.SetState(state);
            BlockStateChanged(position, blockData.Block, state);
        }

        public void SetPanel(Vector2Int position, Panel panel)
        {
            GetChunk(position).Panels[position.x % Chunk.Size, position.y % Chunk.Size] = new PanelData(panel);
            PanelChanged(position, panel);
        }

        /// <summary>
        /// Raises BlockUpdated for the block, if the position is inside the world.
        /// </summary>
        public void UpdateBlock(Vector2Int position)
        {
            if (IsInside(position))
                BlockUpdated(position, GetBlockData(position));
        }

        /// <summary>
        /// The functional block hears of the break first, then air takes the block's place.
        /// </summary>
        public void BreakBlock(Vector2Int position, SharedPlayer player)
        {
            // OnPlayerBreak runs while the block is still in place. SetBlock then disposes of that
            // functional block when air replaces it.
            GetBlockData(position).FunctionalBlock?.OnPlayerBreak(player);
            SetBlock(position, BaseMod.BlockAir);
        }

        public void BreakPanel(Vector2Int position, SharedPlayer player)
        {
            SetPanel(position, BaseMod.PanelNone);
        }

        public void Log(LocalizedString message)
        {
            WorldLog.Add(message);
        }

        /// <summary>
        /// Puts the player where it was when it last left this world, or at the spawn point.
        /// </summary>
        public void AddServerPlayer(ServerClient serverClient)
        {
            _serverPlayers.Add(serverClient);
            _touchedTriggers[serverClient] = new HashSet<Vector2Int>();

            // Saved state is looked up by username, so a player who comes back under the same name
            // returns to where it left.
            if (_savedPlayers.TryGetValue(serverClient.Username, out SavedPlayer saved))
            {
                serverClient.transform.position = new Vector3(saved.X, saved.Y);
                if (saved.CustomRespawnPosition.HasValue)
                    serverClient.SharedPlayer.SetCustomRespawnPosition(saved.CustomRespawnPosition.Value);
                return;
            }

            // Adding 0.5 centres the player on the spawn cell along x, and y is the cell's bottom
            // edge.
            serverClient.transform.position = new Vector3(SpawnPoint.x + 0.5f, SpawnPoint.y);
        }

        public void RemoveServerPlayer(ServerClient serverClient)
        {
            // The position is saved before the player is removed, so it is the position at the
            // moment of leaving.
            SaveServerPlayer(serverClient);
            _serverPlayers.Remove(serverClient);
            _touchedTriggers.Remove(serverClient);
        }

        public void SaveServerPlayer(ServerClient serverClient)
        {
            Vector3 position = serverClient.transform.position;
            _savedPlayers[serverClient.Username] = new SavedPlayer
            {
                X = position.x,
                Y = position.y,
                CustomRespawnPosition = serverClient.SharedPlayer.CustomRespawnPosition
            };
        }

        /// <summary>
        /// The trigger step: each trigger block that a player's collider box overlaps gets
        /// OnTriggerEnter, then OnTriggerStay while it stays, and OnTriggerExit when it leaves.
        /// </summary>
        public void Tick()
        {
            // Iterates over a copy, so a trigger callback that adds or removes a player does not
            // break the loop.
            foreach (ServerClient serverClient in _serverPlayers.ToList())
            {
                VoxelCollider collider = serverClient.GetComponent<VoxelCollider>();
                VoxelBox box = collider.GetVoxelBox();
                var touched = new HashSet<Vector2Int>();

                // Covers the cells from the floor of the box's lower edge up to, but not
                // including, its upper edge. With the default collider at (2.5, 0), x runs from
                // floor(2.1) = 2 while x < 2.9, and y runs 0 and 1 while y < 1.8. Cells outside
                // the world give null and are skipped.
                for (int x = Mathf.FloorToInt(box.StartPoint.x + box.Bounds.Min.x); x < box.StartPoint.x + box.Bounds.Max.x; x++)
                {
                    for (int y = Mathf.FloorToInt(box.StartPoint.y + box.Bounds.Min.y); y < box.StartPoint.y + box.Bounds.Max.y; y++)
                    {
                        var position = new Vector2Int(x, y);
                        if (GetBlockData(position)?.FunctionalBlock is ITrigger trigger)
                        {
                            touched.Add(position);
                            // A cell that was in last tick's set gets Stay; a newly covered cell
                            // gets Enter.
                            if (_touchedTriggers[serverClient].Contains(position))
                                trigger.OnTriggerStay(collider);
                            else
                                trigger.OnTriggerEnter(collider);
                        }
                    }
                }

                // A cell left since the last tick gets Exit only if it still holds a trigger when
                // it is read again here.
                foreach (Vector2Int position in _touchedTriggers[serverClient].Except(touched))
                {
                    if (GetBlockData(position)?.FunctionalBlock is ITrigger trigger)
                        trigger.OnTriggerExit(collider);
                }

                // A callback may have removed the player during this pass. Without this check, the
                // assignment would add an entry again for a player who has left.
                if (_touchedTriggers.ContainsKey(serverClient))
                    _touchedTriggers[serverClient] = touched;
            }
        }

        public static string SerializeWorldToJson(World world)
        {
            var save = new WorldSave
            {
                WorldId = world.WorldId,
                Size = world.Size,
                Owner = world.Owner,
                BackgroundId = world.BackgroundId,
                SpawnPoint = world.SpawnPoint,
                WorldLog = world.WorldLog,
                Players = world._savedPlayers,
                Blocks = new int[world.Size.x * world.Size.y],
                Panels = new int[world.Size.x * world.Size.y]
            };

            for (int x = 0; x < world.Size.x; x++)
            {
                for (int y = 0; y < world.Size.y; y++)
                {
                    var position = new Vector2Int(x, y);
                    BlockData blockData = world.GetBlockData(position);
                    // Column by column: the index is x * Size.y + y, so with Size (4, 3) cell (2,
                    // 1) is at index 7. Palette ids are numbered in the order they are first seen.
                    save.Blocks[x * world.Size.y + y] = PaletteIndex(save.BlockPalette, blockData.Block.Identifier.ToString());
                    save.Panels[x * world.Size.y + y] = PaletteIndex(save.PanelPalette, world.GetPanel(position).Identifier.ToString());
                    // Only non-null states are written, under the key "x,y".
                    if (blockData.State != null)
                        save.BlockStates[$"{x},{y}"] = blockData.State;
                }
            }

            return JsonConvert.SerializeObject(save);

            // Returns the id's index, adding the id to the end of the palette the first time it
            // appears.
            static int PaletteIndex(List<string> palette, string id)
            {
                int index = palette.IndexOf(id);
                if (index >= 0)
                    return index;
                palette.Add(id);
                return palette.Count - 1;
            }
        }

        public static World DeserializeWorldFromJson(string json)
        {
            WorldSave save = JsonConvert.DeserializeObject<WorldSave>(json);
            // The private setters can be used here because this code is inside World.
            var world = new World(save.WorldId, save.Size)
            {
                Owner = save.Owner,
                BackgroundId = save.BackgroundId,
                SpawnPoint = save.SpawnPoint,
                WorldLog = save.WorldLog ?? new WorldLog(),
                _savedPlayers = save.Players ?? new Dictionary<string, SavedPlayer>()
            };

            for (int x = 0; x < save.Size.x; x++)
            {
                for (int y = 0; y < save.Size.y; y++)
                {
                    var position = new Vector2Int(x, y);
                    // When the cell has no entry, state stays null.
                    save.BlockStates.TryGetValue($"{x},{y}", out BlockState state);
                    // Going through SetBlock creates functional blocks again and raises
                    // BlockChanged for each cell.
                    world.SetBlock(position, BlockManager.Instance.GetBlock(save.BlockPalette[save.Blocks[x * save.Size.y + y]]), state);
                    world.SetPanel(position, PanelManager.Instance.GetPanel(save.PanelPalette[save.Panels[x * save.Size.y + y]]));
                }
            }

            return world;
        }

        private bool IsInside(Vector2Int position)
        {
            return position.x >= 0 && position.y >= 0 && position.x < Size.x && position.y < Size.y;
        }

        /// <summary>
        /// Has no bounds check of its own, so callers check with IsInside or must pass positions
        /// inside the world.
        /// </summary>
        private Chunk GetChunk(Vector2Int position) => Chunks[position.x / Chunk.Size][position.y / Chunk.Size];

        /// <summary>
        /// Where a player was when it left, and its checkpoint.
        /// </summary>
        private class SavedPlayer
        {
            /// <summary>
            /// Public fields, so Json.NET can write and read them as part of WorldSave.Players.
            /// </summary>
            public float X;
            public float Y;
            public Vector2Int? CustomRespawnPosition;
        }

        /// <summary>
        /// The saved form: blocks and panels as indexes into palettes of ids, column by column.
        /// </summary>
        private class WorldSave
        {
            public string WorldId;
            public Vector2Int Size;
            public string Owner;
            public string BackgroundId;
            public Vector2Int SpawnPoint;
            /// <summary>
            /// Both palettes start empty and grow during SerializeWorldToJson. Blocks and Panels
            /// hold indexes into them, one for each cell.
            /// </summary>
            public List<string> BlockPalette = new List<string>();
            public int[] Blocks;
            public List<string> PanelPalette = new List<string>();
            public int[] Panels;
            public Dictionary<string, BlockState> BlockStates = new Dictionary<string, BlockState>();
            public WorldLog WorldLog;
            public Dictionary<string, SavedPlayer> Players;
        }
    }
}
