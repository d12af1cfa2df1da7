// Stand-in for the maker's networking library (PhoenixLib.RiptideNetworking), written from its
// callers: the local client, connected in-process to the running server.
namespace PhoenixLib.RiptideNetworking
{
    public class Client
    {
        private Connection _connection;

        public static bool IsClientConnected { get; private set; }
        public static ushort MyId { get; private set; }

        /// <summary>
        /// Connects to the server running in this process.
        /// </summary>
        public void Connect()
        {
            _connection = Server.Instance.Connect();
            MyId = _connection.Id;
            IsClientConnected = true;
        }

        public void Disconnect()
        {
            if (_connection == null)
                return;

            Server.Instance?.DisconnectClient(_connection.Id);
            _connection = null;
            IsClientConnected = false;
        }

        public void Send(Message message) => _connection.Send(message);

        /// <summary>
        /// Hands each message received since the last update to its client handler.
        /// </summary>
        public void Update()
        {
            if (_connection == null)
                return;

            foreach (Message message in _connection.TakeReceived())
                Handlers.Invoke(typeof(Message), message.Id, 0, message);
        }
    }
}
