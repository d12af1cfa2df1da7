/*
 * Awake starts the server and signs the local user in. On success, OnSignedIn connects the local
 * client and sends a Login with its token, game mode id and world id. On the server, that message
 * goes through ServerLogin, which verifies the token with the web service. A verified login stores
 * the verification data, builds the server's player object, sends every registry's id list and
 * joins the world. Each frame, Update pumps both ends. A disconnect undoes the join, the object
 * and the stored data.
 */
using System.Collections.Generic;
using System.Net;
using MyBlocks.Networking;
using MyBlocks.VoxelPhysics;
using MyBlocks.WebAPI;
using PhoenixLib.RiptideNetworking;
using PhoenixLib.Utils;
using PhoenixLib.Visuals;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Runs the server and the local client in one process. The server lets a client in once the
    /// web service has verified its token; the client signs in and asks for a world.
    /// </summary>
    public class GameManager : SingletonBehaviour<GameManager>
    {
        [SerializeField] private Player _playerPrefab;
        [SerializeField] private string _username;
        [SerializeField] private string _requestedGameModeId;
        [SerializeField] private string _worldId = "test";

        /// <summary>
        /// Filled when a token is verified and removed on disconnect; lookups for an id with no
        /// entry return null.
        /// </summary>
        private readonly Dictionary<ushort, WebAPIManager.VerificationData> _verificationData = new Dictionary<ushort, WebAPIManager.VerificationData>();

        public override bool KeepAliveBetweenScenes => true;
        public Server Server { get; private set; }
        public Client Client { get; private set; }
        public Player PlayerPrefab => _playerPrefab;

        /// <summary>
        /// The name the local player signs in with and the game mode it asks for.
        /// </summary>
        public void SetLogin(string username, string requestedGameModeId)
        {
            // Awake reads _username at sign-in, and OnSignedIn reads _requestedGameModeId later. A
            // call after those points therefore changes nothing that is sent.
            _username = username;
            _requestedGameModeId = requestedGameModeId;
        }

        protected override void Awake()
        {
            base.Awake();
            // Any instance that is not Instance returns here, so a second GameManager starts no
            // second server or sign-in.
            if (Instance != this)
                return;

            // The value is discarded; only the access to ModLoader.Instance before the server
            // starts matters.
            _ = ModLoader.Instance;

            Server = new Server();
            // Subscribed before Start, so disconnects from the first connections are seen.
            Server.ClientDisconnected += OnClientDisconnected;
            Server.Start();

            // The returned task is discarded; the outcome arrives through the two callbacks.
            _ = APIClient.Instance.SignIn(_username, OnSignedIn, OnSignInFailed);
        }

        private void Update()
        {
            // Client stays null until sign-in succeeds, so it is pumped only after that.
            Server?.Update();
            Client?.Update();
        }

        protected override void OnDestroy()
        {
            if (Instance == this)
            {
                Client?.Disconnect();
                // Server needs no null check here, since the instance that passed Awake's check
                // created it.
                Server.Stop();
            }

            base.OnDestroy();
        }

        public WebAPIManager.VerificationData GetVerificationData(ushort clientId)
        {
            return _verificationData.TryGetValue(clientId, out WebAPIManager.VerificationData verificationData) ? verificationData : null;
        }

        /// <summary>
        /// Connects the local client and asks to join the world.
        /// </summary>
        private void OnSignedIn()
        {
            Client = new Client();
            Client.Connect();

            // Token, game mode id and then world id; ServerHandleLogin reads them in this order.
            Message message = Message.Create(MessageSendMode.Reliable, ClientToServerId.Login);
            message.AddString(APIClient.Instance.Token);
            message.AddString(_requestedGameModeId);
            message.AddString(_worldId);
            Client.Send(message);
        }

        private void OnSignInFailed(HttpStatusCode statusCode, string error)
        {
            Debug.LogWarning($"Could not sign in as '{_username}': {statusCode}: {error}");
        }

        /// <summary>
        /// Makes the server's object for the verified player, sends it the id lists and adds it to
        /// the world it asked for.
        /// </summary>
        private void ServerLogin(ushort clientId, string token, string requestedGameModeId, string worldId)
        {
            // Both callbacks capture clientId, because the verification reply can arrive frames
            // later.
            _ = WebAPIManager.Instance.ServerVerifyToken(token, verificationData =>
            {
                // A second verified login under the same id overwrites the earlier data.
                _verificationData[clientId] = verificationData;

                var serverPlayer = new GameObject("Server Client", typeof(ServerClient), typeof(SharedPlayer), typeof(VoxelCollider), typeof(VoxelRigidbody), typeof(TransparencyController));
                serverPlayer.transform.SetParent(transform);
                // Setup registers the object under clientId, which ChatManager and
                // OnClientDisconnected look it up by.
                serverPlayer.GetComponent<ServerClient>().Setup(clientId, verificationData.Username, requestedGameModeId);

                // Every registry sends its id list before the client is added to a world.
                foreach (IIdentifiableManager manager in IdentifiableManagerManager.ManagerDictionary.Values)
                    manager.SendIdListToClient(clientId);

                // An unknown world id yields no handler, so the client stays connected but in no
                // world.
                WorldManager.Instance.GetWorldHandler(worldId)?.AddClient(clientId);
            }, (statusCode, error) =>
            {
                Debug.LogWarning($"Login of client {clientId} refused: {statusCode}: {error}");
                // A refused token ends the connection instead of leaving an unverified client
                // connected.
                Server.DisconnectClient(clientId);
            });
        }

        private void OnClientDisconnected(ushort clientId)
        {
            ServerClient serverClient = ServerClient.GetClient(clientId);
            if (serverClient != null)
            {
                // Leaves the world before the object goes, while its ActiveWorldHandler is still
                // reachable.
                serverClient.ActiveWorldHandler?.RemoveClient(clientId);
                // ServerClient.OnDestroy then takes the id out of ServerClients.
                Destroy(serverClient.gameObject);
            }

            // Runs even when no ServerClient exists, such as a disconnect before verification
            // answered.
            _verificationData.Remove(clientId);
        }

        [MessageHandler((ushort)ClientToServerId.Login)]
        private static void ServerHandleLogin(ushort fromClientId, Message message)
        {
            Instance.ServerLogin(fromClientId, message.GetString(), message.GetString(), message.GetString());
        }
    }
}
