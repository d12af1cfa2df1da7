using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Holds a WorldHandler per loaded world, each on its own layer. Only the handler of the local
    /// client's world, the active world, renders.
    /// </summary>
    public class WorldManager : SingletonBehaviour<WorldManager>
    {
        public const string WorldsFolder = "Worlds";

        public static event Action<World> ActiveWorldChanged = _ => { };

        [SerializeField] private WorldHandler _worldHandlerPrefab;

        private readonly Dictionary<string, WorldHandler> _worldHandlers = new Dictionary<string, WorldHandler>();

        public World ActiveWorld { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            WorldHandler.ClientWorldHandlerChanged += OnClientWorldHandlerChanged;
        }

        protected override void OnDestroy()
        {
            WorldHandler.ClientWorldHandlerChanged -= OnClientWorldHandlerChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// Loads the world saved as Worlds/{worldId}.json in the game's data folder. False when there
        /// is no such file.
        /// </summary>
        public bool TryLoadWorldLocal(string worldId)
        {
            string path = Path.Combine(Application.dataPath, WorldsFolder, worldId + ".json");
            if (!File.Exists(path))
                return false;

            CreateWorldHandler(World.DeserializeWorldFromJson(File.ReadAllText(path)));
            return true;
        }

        /// <summary>
        /// Makes a handler for the world on the lowest free layer.
        /// </summary>
        public WorldHandler CreateWorldHandler(World world)
        {
            WorldHandler worldHandler = Instantiate(_worldHandlerPrefab, transform);
            int layerId = 0;
            while (_worldHandlers.Values.Any(h => h.LayerId == layerId))
                layerId++;

            worldHandler.SetLayer(layerId);
            worldHandler.SetRendering(world == ActiveWorld);
            worldHandler.SetWorld(world);
            _worldHandlers[world.WorldId] = worldHandler;
            return worldHandler;
        }

        public WorldHandler GetWorldHandler(string worldId)
        {
            return worldId != null && _worldHandlers.TryGetValue(worldId, out WorldHandler worldHandler) ? worldHandler : null;
        }

        /// <summary>
        /// The handler saves its world, then it is removed.
        /// </summary>
        public void UnloadWorld(string worldId)
        {
            if (!_worldHandlers.Remove(worldId, out WorldHandler worldHandler))
                return;

            if (ActiveWorld == worldHandler.World)
                SetActiveWorld(null);

            StartCoroutine(UnloadWorldCoroutine(worldHandler));
        }

        /// <summary>
        /// SetWorld(null) saves the world over the next two frames, so the handler outlives them.
        /// </summary>
        private IEnumerator UnloadWorldCoroutine(WorldHandler worldHandler)
        {
            worldHandler.SetWorld(null);
            yield return null;
            yield return null;
            yield return null;
            Destroy(worldHandler.gameObject);
        }

        private void SetActiveWorld(World world)
        {
            ActiveWorld = world;
            foreach (WorldHandler worldHandler in _worldHandlers.Values)
                worldHandler.SetRendering(worldHandler.World == world);

            ActiveWorldChanged(world);
        }

        private void OnClientWorldHandlerChanged(ushort clientId, WorldHandler worldHandler)
        {
            if (Client.IsClientConnected && clientId == Client.MyId)
                SetActiveWorld(worldHandler.World);
        }
    }
}
