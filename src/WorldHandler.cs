/*
 * Hosts one loaded World in a Unity scene: it runs fixed-rate ticks, periodic saves and unloading
 * when empty, tracks which client ids are in the world, and relays world changes to them. SetWorld
 * subscribes to the world's change events, and on the server each handler wraps the change in a
 * reliable message sent through ServerSendMessageToWorldPlayers. Punches go into DamageHandler,
 * whose updates return to OnBlockDamaged and OnPanelDamaged to break blocks or panels. Saving
 * copies connected players into the world, then serializes it over several frames and uploads the
 * JSON through WebAPIManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using PhoenixLib.Localization;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using MyBlocks.Networking;
using MyBlocks.WebAPI;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A MonoBehaviour, so Unity calls Awake, Update and OnDestroy; one instance serves one world
    /// at a time.
    /// </summary>
    public class WorldHandler : MonoBehaviour
    {
        /// <summary>
        /// At 20 ticks per second SecondsPerTick is 0.05 s; MaxTimeBehind is the lag in seconds
        /// after which missed ticks are dropped instead of caught up.
        /// </summary>
        public const int TicksPerSecond = 20;
        /// <summary>
        /// SetLayer shifts each layer this far along z.
        /// </summary>
        public const float LayerDistance = 2f;
        /// <summary>
        /// Seconds between autosaves, counted from the last SaveCurrentWorld call.
        /// </summary>
        public const float AutoSaveInterval = 300f;
        /// <summary>
        /// Seconds an empty world stays loaded after the last client left before Update unloads it.
        /// </summary>
        public const float NoClientsUnloadDelay = 30f;
        public const float SecondsPerTick = 1f / TicksPerSecond;
        public const float MaxTimeBehind = 5f;

        /// <summary>
        /// Raised with the client id and this handler once AddClient has made this the client's
        /// active handler on the server.
        /// </summary>
        public static event Action<ushort, WorldHandler> ClientWorldHandlerChanged = (ushort _, WorldHandler _) => { };

        /// <summary>
        /// Events start with no-op delegates so they can be invoked without a null check.
        /// </summary>
        public event Action<World> WorldChanged = (World _) => { };
        public event Action<ushort> PlayerAdded = (ushort _) => { };
        public event Action<ushort> PlayerRemoved = (ushort _) => { };

        [SerializeField] private WorldRenderer _worldRendererPrefab;
        [SerializeField] private WorldBlockDamageRenderer _worldBlockDamageRendererPrefab;

        private WorldRenderer _worldRenderer;
        private WorldBlockDamageRenderer _worldBlockDamageRenderer;
        /// <summary>
        /// Kept so renderers created later in SetWorld start in the current rendering state.
        /// </summary>
        private bool _isRendering = true;

        /// <summary>
        /// Re-entrancy guard for the world event handlers: while one handler is sending, any world
        /// event it triggers is ignored instead of being relayed again.
        /// </summary>
        private bool _isSendingData;

        /// <summary>
        /// Starting at float.MinValue lets the first autosave check pass unless a save has already
        /// stamped the time.
        /// </summary>
        private float _lastSaveTime = float.MinValue;

        /// <summary>
        /// Scheduled time of the last tick, advanced in steps of SecondsPerTick instead of being
        /// set to the current time.
        /// </summary>
        private float _lastTickTime;
        /// <summary>
        /// Starts at 0, so a world that never receives a client is unloaded once Time.time reaches
        /// NoClientsUnloadDelay.
        /// </summary>
        private float _lastClientLeftTime;
        private bool _debugDoSingleTick;
        /// <summary>
        /// When false, ticking pauses except for single steps requested through _debugDoSingleTick.
        /// </summary>
        private bool _debugDoTick = true;

        public World World { get; private set; }
        public int LayerId { get; private set; }
        public HashSet<ushort> Clients { get; private set; } = new HashSet<ushort>();
        public WorldDamageHandler DamageHandler { get; private set; } = new WorldDamageHandler();

        private void Awake()
        {
            // Links the damage handler back to this handler and listens for its updates; OnDestroy
            // clears the link.
            DamageHandler.SetWorldHandler(this);
            DamageHandler.BlockDamageUpdated += OnBlockDamaged;
            DamageHandler.PanelDamageUpdated += OnPanelDamaged;
        }

        private void Update()
        {
            if (World == null) return;
            // Only the server simulates, ticks and saves; clients stop here.
            if (!Server.IsRunning) return;

            // DEBUG DO TICK
            if (Input.GetKeyDown(KeyCode.T))
            {
                _debugDoTick = !_debugDoTick;
                // Resetting the tick clock avoids a burst of catch-up ticks when ticking is
                // switched back on.
                _lastTickTime = Time.time;
            }

            // DEBUG SINGLE TICK
            if (Input.GetKeyDown(KeyCode.G))
            {
                _debugDoSingleTick = true;
            }

            // Unloading is handed to WorldManager by world id, and the return skips the rest of
            // this frame's work for the world being unloaded.
            if (Clients.Count == 0 && Time.time >= _lastClientLeftTime + NoClientsUnloadDelay)
            {
                Debug.Log($"No players on world '{World.WorldId}' for {NoClientsUnloadDelay:0.#}s. Saving and unloading world...");
                SingletonBehaviour<WorldManager>.Instance.UnloadWorld(World.WorldId);
                return;
            }

            DamageHandler.Update();
            // A pending single-step request also enters UpdateTicks, and Tick clears it after one
            // tick.
            if (_debugDoTick || _debugDoSingleTick) UpdateTicks();

            UpdateAutoSave();
        }

        private void OnDestroy()
        {
            DamageHandler.SetWorldHandler(null);
        }

        public void SaveCurrentWorld()
        {
            if (World == null) return;

            // Cannot save as client
            if (!Server.IsRunning && Client.IsClientConnected) return;

            // The time is stamped before the server check, so a call with no server running still
            // restarts the autosave interval.
            _lastSaveTime = Time.time;
            if (Server.IsRunning)
            {
                // Players are written into the world first so the serialized data holds their
                // current state; the world is passed to the coroutine so a later SetWorld does not
                // change which world it saves.
                PrepareWorldForSave();
                StartCoroutine(ServerSaveWorldCoroutine(World));
            }
        }

        public void SetWorld(World world)
        {
            // The old world is unsubscribed and saved while World still refers to it, before the
            // property is replaced.
            if (this.World != null)
            {
                World.OwnerChanged -= OnOwnerChanged;
                World.BackgroundChanged -= OnBackgroundChanged;
                World.PanelChanged -= OnBackPanelChanged;
                World.BlockChanged -= OnBlockChanged;
                World.BlockStateChanged -= OnBlockStateChanged;
                World.BlockUpdated -= OnBlockUpdated;
                World.WorldLog.LogMessageAdded -= OnWorldLogMessageAdded;

                SaveCurrentWorld();
            }

            this.World = world;
            // The name stays marked inactive when world is null.
            name = "World Handler (inactive)";

            if (World != null)
            {
                // Restarting the tick clock keeps the new world from running catch-up ticks for
                // time before it was set.
                _lastTickTime = Time.time;

                // Renderers are created on first use and reused for later worlds.
                if (_worldRenderer == null)
                {
                    _worldRenderer = Instantiate(_worldRendererPrefab, transform);
                    _worldRenderer.transform.localPosition = Vector3.zero;
                    _worldRenderer.SetRendering(_isRendering);
                }

                if (_worldBlockDamageRenderer == null)
                {
                    _worldBlockDamageRenderer = Instantiate(_worldBlockDamageRendererPrefab, transform);
                    _worldBlockDamageRenderer.transform.localPosition = Vector3.zero;
                    _worldBlockDamageRenderer.SetRendering(_isRendering);
                    _worldBlockDamageRenderer.SetDamageHandler(DamageHandler);
                }

                name = "World Handler ['" + world.WorldId + "']";

                World.OwnerChanged += OnOwnerChanged;
                World.BackgroundChanged += OnBackgroundChanged;
                World.PanelChanged += OnBackPanelChanged;
                World.BlockChanged += OnBlockChanged;
                World.BlockStateChanged += OnBlockStateChanged;
                World.BlockUpdated += OnBlockUpdated;
                World.WorldLog.LogMessageAdded += OnWorldLogMessageAdded;

                // Saving at once stamps _lastSaveTime, so the next autosave comes AutoSaveInterval
                // later.
                SaveCurrentWorld();
            }

            // Tell renderer to reload world
            if (_worldRenderer != null) _worldRenderer.SetWorld(World);
            // Raised for null too, so listeners learn when the handler is cleared.
            WorldChanged(World);
        }

        public void SetLayer(int layerId)
        {
            LayerId = layerId;
            // Layers differ only in z; for example layer 3 sits at z = 6.
            transform.position = new Vector3(transform.position.x, transform.position.y, LayerDistance * LayerId);
        }

        public void SetRendering(bool isRendering)
        {
            _isRendering = isRendering;

            if (_worldRenderer != null) _worldRenderer.SetRendering(_isRendering);
            if (_worldBlockDamageRenderer != null) _worldBlockDamageRenderer.SetRendering(_isRendering);
        }

        public bool PunchPanel(Vector2Int blockPosition, SharedPlayer player)
        {
            // True when DamageHandler returns a non-null result for this player and position,
            // false when it returns null.
            return DamageHandler.PlayerPunchPanel(player.Id, blockPosition) != null;
        }

        public bool PunchBlock(Vector2Int blockPosition, SharedPlayer player)
        {
            return DamageHandler.PlayerPunchBlock(player.Id, blockPosition) != null;
        }

        public void Tick()
        {
            // Clearing the flag limits a debug single step to one tick.
            _debugDoSingleTick = false;
            World?.Tick();
        }

        public void AddClient(ushort clientId)
        {
            // Duplicate ids are ignored, so PlayerAdded fires at most once per join.
            if (Clients.Contains(clientId)) return;

            Clients.Add(clientId);

            // Server setup runs only for ids known to ServerClient; other ids are just recorded
            // and announced through PlayerAdded.
            if (Server.IsRunning && ServerClient.ServerClients.ContainsKey(clientId))
            {
                ServerClient serverClient = ServerClient.ServerClients[clientId];

                Debug.Log("Added '" + serverClient.Username + "' to world '" + World.WorldId + "'");

                WebAPIManager.VerificationData verificationData = SingletonBehaviour<GameManager>.Instance.GetVerificationData(clientId);

                GameMode requestedGameMode = null;
                // A requested game mode applies only if an id was given and the verified role has
                // the set_gamemode permission; a null lookup result leaves the current mode.
                if (!string.IsNullOrEmpty(serverClient.RequestedGameModeId) && verificationData.Role.HasPermission("set_gamemode"))
                {
                    requestedGameMode = Singleton<GameModeManager>.Instance.GetGameMode(serverClient.RequestedGameModeId);
                }

                if (requestedGameMode != null)
                    serverClient.SharedPlayer.SetGameMode(requestedGameMode);

                // With no world set, the player is not logged or added, but spawn messages are
                // still exchanged.
                if (World != null)
                {
                    // Log message
                    if (serverClient.SharedPlayer.GameMode.ShowJoinAndLeaveMessages)
                    {
                        LocalizedString logMessage = (LocalizedString)"system_player_join";
                        logMessage.UpdateKeyValue("USERNAME", serverClient.Username);
                        World.Log(logMessage);
                    }

                    World.AddServerPlayer(serverClient);
                }

                // The game mode is settled first, so its restrictor picks who sees the spawn. The
                // message goes to matching players except the newcomer without being released,
                // then to the newcomer with release requested, so one message serves both sends.
                Message spawnMessage = serverClient.GetSpawnMessage();
                ServerSendMessageToWorldPlayers(spawnMessage, serverClient.SharedPlayer.GameMode.SpawnDataRestrictor.PlayerCondition, clientId, false);
                Server.Instance.Send(spawnMessage, clientId, true);

                // Send the new player all other clients that should be visible.
                foreach (ushort otherClientId in Clients)
                {
                    if (otherClientId == clientId) continue;
                    ServerClient otherServerClient = ServerClient.ServerClients[otherClientId];
                    // A player is shown to the newcomer only if that player's restrictor allows
                    // the newcomer's game mode.
                    if (otherServerClient.SharedPlayer.GameMode.SpawnDataRestrictor.IsAllowed(serverClient.SharedPlayer.GameMode))
                        Server.Instance.Send(otherServerClient.GetSpawnMessage(), clientId, true);
                }

                // The active handler is set only after all spawn messages are sent.
                serverClient.SetActiveWorldHandler(this);
                ClientWorldHandlerChanged(clientId, this);
            }

            PlayerAdded(clientId);
        }

        public void RemoveClient(ushort clientId)
        {
            if (!Clients.Contains(clientId)) return;

            // The id leaves Clients before the despawn broadcast, so the leaving client never gets
            // its own despawn; the timestamp starts the empty-world unload countdown.
            Clients.Remove(clientId);
            _lastClientLeftTime = Time.time;

            if (Server.IsRunning && ServerClient.ServerClients.ContainsKey(clientId))
            {
                ServerClient serverClient = ServerClient.ServerClients[clientId];

                Message despawnMessage = serverClient.GetDespawnMessage();
                ServerSendMessageToWorldPlayers(despawnMessage, serverClient.SharedPlayer.GameMode.SpawnDataRestrictor.PlayerCondition);

                Debug.Log("Removed '" + serverClient.Username + "' from world '" + World.WorldId + "'");

                serverClient.SetActiveWorldHandler(null);

                if (World != null)
                {
                    // Log message
                    if (serverClient.SharedPlayer.GameMode.ShowJoinAndLeaveMessages)
                    {
                        LocalizedString logMessage = (LocalizedString)"system_player_left";
                        logMessage.UpdateKeyValue("USERNAME", serverClient.Username);
                        World.Log(logMessage);
                    }

                    // The player is taken out of the world after the leave message is logged.
                    World.RemoveServerPlayer(serverClient);
                }
            }

            PlayerRemoved(clientId);
        }

        /// <summary>
        /// Sends to each world client except one id. Each send passes false and the message is
        /// released once after the loop when shouldRelease is true, so callers that reuse the
        /// message pass false.
        /// </summary>
        public void ServerSendMessageToWorldPlayers(Message message, ushort exceptToClientId, bool shouldRelease = true)
        {
            foreach (ushort clientId in Clients)
            {
                if (clientId == exceptToClientId) continue;

                Server.Instance.Send(message, clientId, false);
            }

            if (shouldRelease)
                message.Release();
        }

        /// <summary>
        /// Same as above with no exclusion.
        /// </summary>
        public void ServerSendMessageToWorldPlayers(Message message, bool shouldRelease = true)
        {
            foreach (ushort clientId in Clients)
            {
                Server.Instance.Send(message, clientId, false);
            }

            if (shouldRelease)
                message.Release();
        }

        /// <summary>
        /// Sends only to clients for which playerCondition returns true for ServerClient.GetClient
        /// of their id, skipping exceptToClientId.
        /// </summary>
        public void ServerSendMessageToWorldPlayers(Message message, Func<ServerClient, bool> playerCondition, ushort exceptToClientId, bool shouldRelease = true)
        {
            foreach (ushort clientId in Clients)
            {
                if (clientId == exceptToClientId) continue;

                ServerClient serverClient = ServerClient.GetClient(clientId);
                if (playerCondition(serverClient))
                    Server.Instance.Send(message, clientId, false);
            }

            if (shouldRelease)
                message.Release();
        }

        /// <summary>
        /// Filtered send with no exclusion.
        /// </summary>
        public void ServerSendMessageToWorldPlayers(Message message, Func<ServerClient, bool> playerCondition, bool shouldRelease = true)
        {
            foreach (ushort clientId in Clients)
            {
                ServerClient serverClient = ServerClient.GetClient(clientId);
                if (playerCondition(serverClient))
                    Server.Instance.Send(message, clientId, false);
            }

            if (shouldRelease)
                message.Release();
        }

        /// <summary>
        /// Writes the state of each client in Clients that still has a ServerClient entry into
        /// World; ids without one are skipped.
        /// </summary>
        private void PrepareWorldForSave()
        {
            // Save server clients
            foreach (ushort clientId in Clients)
            {
                if (ServerClient.ServerClients.ContainsKey(clientId))
                {
                    World.SaveServerPlayer(ServerClient.ServerClients[clientId]);
                }
            }
        }

        private IEnumerator ServerSaveWorldCoroutine(World world)
        {
            if (world == null) yield break;

            // Waiting a frame before and after serialization spreads the save work over frames.
            yield return null;

            string worldDataJson = World.SerializeWorldToJson(world);

            // A null result means serialization failed, and nothing is uploaded.
            if (worldDataJson == null)
            {
                Debug.LogWarning("Could not convert world '" + world.WorldId + "' to string!");
                yield break;
            }

            yield return null;

            // The upload is asynchronous; its success or failure is only logged in the callbacks.
            SingletonBehaviour<WebAPIManager>.Instance.ServerSaveWorldData(world.WorldId, worldDataJson, () =>
            {
                Debug.Log($"Successfully saved world '{world.WorldId}' in database.");
            }, (HttpStatusCode statusCode, string error) =>
            {
                Debug.LogWarning($"Failed to save world '{world.WorldId}' to database: {statusCode}: {error}");
            });
        }

        private void UpdateTicks()
        {
            // At most one tick runs per frame. Stepping by a fixed 0.05 s keeps the average at 20
            // per second: a frame 0.12 s after the scheduled time runs one tick and leaves 0.07 s
            // to catch up in later frames.
            if (Time.time < _lastTickTime + SecondsPerTick) return;
            _lastTickTime += SecondsPerTick;

            Tick();

            float secondsBehind = Time.time - _lastTickTime;
            // Beyond 5 s of lag the backlog is dropped: 6 s behind gives RoundToInt(6 × 20) = 120
            // skipped ticks, and the clock jumps to now.
            if (secondsBehind > MaxTimeBehind)
            {
                int ticksSkipped = Mathf.RoundToInt(secondsBehind * TicksPerSecond);
                Debug.LogWarning($"Running {secondsBehind:0.00} seconds behind! Skipping {ticksSkipped} ticks...");
                _lastTickTime = Time.time;
            }
        }

        private void UpdateAutoSave()
        {
            if (!Server.IsRunning) return;
            // SaveCurrentWorld stamps _lastSaveTime, so this passes once per AutoSaveInterval.
            if (Time.time < _lastSaveTime + AutoSaveInterval) return;

            Debug.Log("Autosaving '" + World.WorldId + "'...");

            SaveCurrentWorld();
        }

        private void OnOwnerChanged(string owner)
        {
            // The same guard pattern wraps each world event handler below, so changes raised while
            // relaying one are not relayed again.
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                // The owner is stored through the web API and also broadcast to the world's
                // players; the static local functions only log the API result.
                SingletonBehaviour<WebAPIManager>.Instance.ServerSetWorldOwner(World.WorldId, owner, OnSetWorldOwnerSuccess, OnSetWorldOwnerFailed);
                ServerSendOwnerChange(this, owner);
            }

            _isSendingData = false;

            static void OnSetWorldOwnerSuccess()
            {
                Debug.Log("Successfully set new world owner.");
            }

            static void OnSetWorldOwnerFailed(HttpStatusCode statusCode, string error)
            {
                Debug.LogWarning($"Failed to set new world owner: {statusCode}: {error}");
            }
        }

        private void OnBackgroundChanged(string backgroundId)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                ServerSendBackgroundChange(this, backgroundId);
            }

            _isSendingData = false;
        }

        private void OnBackPanelChanged(Vector2Int blockPosition, Panel backPanel)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                // Only the panel's index is sent.
                ServerSendBackPanelChange(this, blockPosition, backPanel.Index);
            }

            _isSendingData = false;
        }

        private void OnBlockChanged(Vector2Int blockPosition, BlockDefinition block, BlockState state)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                // The block goes out as its index with its state.
                ServerSendBlockChange(this, blockPosition, block.Index, state);
            }

            _isSendingData = false;
        }

        private void OnBlockStateChanged(Vector2Int blockPosition, BlockDefinition block, BlockState state)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                ServerSendBlockStateChange(this, blockPosition, state);
            }

            _isSendingData = false;
        }

        private void OnBlockUpdated(Vector2Int blockPosition, BlockData block)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                ServerSendBlockUpdate(this, blockPosition);
            }

            _isSendingData = false;
        }

        private void OnWorldLogMessageAdded(WorldChatLogEntry logEntry)
        {
            if (_isSendingData) return;
            _isSendingData = true;

            if (Server.IsRunning)
            {
                ServerSendWorldLogEntry(this, logEntry);
            }

            _isSendingData = false;
        }

        private void OnPanelDamaged(WorldDamageHandler.DamageData damagedPanelData)
        {
            // Non-positive damage never breaks anything. A panel breaks once the reported damage
            // reaches its Hardness: with Hardness 4, damage 3 returns here and damage 4 breaks it,
            // crediting the last player who hit it.
            if (damagedPanelData.Damage <= 0) return;
            if (World == null) return;

            var panelData = World.GetPanelData(damagedPanelData.Position);

            if (damagedPanelData.Damage < panelData.Panel.Hardness) return;

            World.BreakPanel(damagedPanelData.Position, damagedPanelData.GetLastHitPlayer());
        }

        private void OnBlockDamaged(WorldDamageHandler.DamageData damagedBlockData)
        {
            // Same rule for blocks, checked against the block's Hardness.
            if (damagedBlockData.Damage <= 0) return;
            if (World == null) return;

            var blockData = World.GetBlockData(damagedBlockData.Position);

            if (damagedBlockData.Damage < blockData.Block.Hardness) return;

            World.BreakBlock(damagedBlockData.Position, damagedBlockData.GetLastHitPlayer());
        }

        #region Serverside Messaging Methods

        /// <summary>
        /// Each method here builds a reliable message, writes its fields in payload order and sends
        /// it with shouldRelease left true, so the message is released after sending. A null owner
        /// is written as an empty string.
        /// </summary>
        private static void ServerSendOwnerChange(WorldHandler worldHandler, string owner)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.OwnerChange);

            message.Add(owner ?? "");

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// A null background id is sent as an empty string.
        /// </summary>
        private static void ServerSendBackgroundChange(WorldHandler worldHandler, string backgroundId)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.BackgroundChange);

            message.Add(backgroundId ?? "");

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// Payload: block position, then back panel index.
        /// </summary>
        private static void ServerSendBackPanelChange(WorldHandler worldHandler, Vector2Int blockPosition, int backPanelIndex)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.BackPanelChange);

            message.Add(blockPosition);
            message.Add(backPanelIndex);

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// Payload: position, block index, then state.
        /// </summary>
        private static void ServerSendBlockChange(WorldHandler worldHandler, Vector2Int blockPosition, int blockIndex, BlockState state)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.BlockChange);

            message.Add(blockPosition);
            message.Add(blockIndex);
            message.Add(state);

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// Payload: position and state, without the block index.
        /// </summary>
        private static void ServerSendBlockStateChange(WorldHandler worldHandler, Vector2Int blockPosition, BlockState state)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.BlockStateChange);

            message.Add(blockPosition);
            message.Add(state);

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// Only the position is sent.
        /// </summary>
        private static void ServerSendBlockUpdate(WorldHandler worldHandler, Vector2Int blockPosition)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.BlockUpdate);

            message.Add(blockPosition);

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        /// <summary>
        /// The whole log entry is written as the payload.
        /// </summary>
        private static void ServerSendWorldLogEntry(WorldHandler worldHandler, WorldChatLogEntry logEntry)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ServerToClientId.WorldLogEntry);

            message.Add(logEntry);

            if (Client.IsClientConnected)
            {
                // Send to all but the host
                worldHandler.ServerSendMessageToWorldPlayers(message, Client.MyId);
            }
            // Only server is running
            else
            {
                // Send to all
                worldHandler.ServerSendMessageToWorldPlayers(message);
            }
        }

        #endregion
    }
}
