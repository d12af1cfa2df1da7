// Stand-in for the maker's networking library (PhoenixLib.RiptideNetworking), written from its
// callers: an in-process server whose connections hold the bytes sent to them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PhoenixLib.RiptideNetworking
{
    public class Server
    {
        private readonly Dictionary<ushort, Connection> _connections = new Dictionary<ushort, Connection>();
        private readonly Queue<(ushort FromClientId, byte[] Bytes)> _received = new Queue<(ushort, byte[])>();
        private ushort _nextClientId = 1;
        private bool _isRunning;

        public static Server Instance { get; private set; }
        public static bool IsRunning => Instance != null && Instance._isRunning;

        public event Action<ushort> ClientConnected = _ => { };
        public event Action<ushort> ClientDisconnected = _ => { };

        public void Start()
        {
            _isRunning = true;
            Instance = this;
        }

        public void Stop()
        {
            foreach (ushort clientId in _connections.Keys.ToList())
                DisconnectClient(clientId);

            _isRunning = false;
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Stand-in only: opens a connection to this server, as a client joining over the network.
        /// </summary>
        public Connection Connect()
        {
            var connection = new Connection(this, _nextClientId++);
            _connections[connection.Id] = connection;
            ClientConnected(connection.Id);
            return connection;
        }

        public void DisconnectClient(ushort clientId)
        {
            if (_connections.Remove(clientId))
                ClientDisconnected(clientId);
        }

        public void Send(Message message, ushort toClient, bool shouldRelease = true)
        {
            if (_connections.TryGetValue(toClient, out Connection connection))
                connection.Received.Enqueue(message.ToBytes());

            if (shouldRelease)
                message.Release();
        }

        /// <summary>
        /// Hands each message received since the last update to its server handler.
        /// </summary>
        public void Update()
        {
            while (_received.Count > 0)
            {
                (ushort fromClientId, byte[] bytes) = _received.Dequeue();
                Message message = Message.FromBytes(bytes);
                Handlers.Invoke(typeof(ushort), message.Id, fromClientId, message);
            }
        }

        internal void Receive(ushort fromClientId, byte[] bytes) => _received.Enqueue((fromClientId, bytes));
    }

    /// <summary>
    /// Stand-in only: one client's connection as the server holds it.
    /// </summary>
    public class Connection
    {
        private readonly Server _server;

        internal Connection(Server server, ushort id)
        {
            _server = server;
            Id = id;
        }

        public ushort Id { get; }
        internal Queue<byte[]> Received { get; } = new Queue<byte[]>();

        /// <summary>
        /// Sends to the server from this connection's client.
        /// </summary>
        public void Send(Message message)
        {
            _server.Receive(Id, message.ToBytes());
            message.Release();
        }

        /// <summary>
        /// The messages the server sent here since the last call, read from just after their id.
        /// </summary>
        public List<Message> TakeReceived()
        {
            var messages = Received.Select(Message.FromBytes).ToList();
            Received.Clear();
            return messages;
        }
    }

    /// <summary>
    /// The static [MessageHandler] methods: (Message) on clients, (ushort fromClientId, Message) on
    /// the server.
    /// </summary>
    internal static class Handlers
    {
        private static Dictionary<(Type, ushort), MethodInfo> _handlers;

        internal static void Invoke(Type side, ushort messageId, params object[] args)
        {
            // Only assemblies that reference this library can declare handlers.
            string library = typeof(Handlers).Assembly.GetName().Name;
            _handlers ??= AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == library))
                .SelectMany(LoadableTypes)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(MessageHandlerAttribute)))
                .ToDictionary(m => (m.GetParameters()[0].ParameterType, m.GetCustomAttribute<MessageHandlerAttribute>().MessageId));

            if (_handlers.TryGetValue((side, messageId), out MethodInfo handler))
                handler.Invoke(null, side == typeof(ushort) ? args : args.Skip(1).ToArray());
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null);
            }
        }
    }
}
