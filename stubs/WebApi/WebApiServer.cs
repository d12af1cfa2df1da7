// Stand-in for the game's web service: an in-memory HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace WebApi
{
    /// <summary>
    /// Serves sign-in, token checks, world data and owners, and private messages, all kept in memory.
    /// </summary>
    public class WebApiServer : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _adminNames;
        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _namesByToken = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _worldData = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _worldOwners = new Dictionary<string, string>();
        private readonly List<StoredMessage> _messages = new List<StoredMessage>();
        private DateTime _lastTimestamp = DateTime.MinValue;

        /// <summary>
        /// Prepares a server for http://127.0.0.1:{port}/; the named players get the admin role.
        /// </summary>
        public WebApiServer(int port, IEnumerable<string> adminNames)
        {
            BaseAddress = $"http://127.0.0.1:{port}/";
            _adminNames = new HashSet<string>(adminNames ?? Enumerable.Empty<string>());
            _listener.Prefixes.Add(BaseAddress);
        }

        /// <summary>
        /// The address the server listens on, ending with a slash.
        /// </summary>
        public string BaseAddress { get; }

        /// <summary>
        /// Starts listening and answering requests on a background task.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        /// <summary>
        /// Stops listening; stored data stays readable.
        /// </summary>
        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Close();
        }

        public void Dispose() => Stop();

        /// <summary>
        /// Returns the world JSON last stored for the world, or null.
        /// </summary>
        public string GetWorldData(string worldId)
        {
            lock (_lock)
                return _worldData.GetValueOrDefault(worldId);
        }

        /// <summary>
        /// Returns the owner last stored for the world, or null.
        /// </summary>
        public string GetWorldOwner(string worldId)
        {
            lock (_lock)
                return _worldOwners.GetValueOrDefault(worldId);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            int status;
            object body;
            try
            {
                lock (_lock)
                {
                    (status, body) = (request.HttpMethod, path) switch
                    {
                        ("POST", ["auth", "signin"]) => SignIn((string)ReadJson(request)["name"]),
                        ("GET", ["auth", "verify"]) => Verify(request.QueryString["token"]),
                        ("PUT", ["worlds", var worldId, "data"]) => Store(_worldData, worldId, ReadBody(request)),
                        ("PUT", ["worlds", var worldId, "owner"]) => Store(_worldOwners, worldId, (string)ReadJson(request)["owner"]),
                        ("POST", ["messages"]) => AddMessage(ReadJson(request).ToObject<StoredMessage>()),
                        ("GET", ["messages", "received"]) => GetMessages(request, m => m.Recipient),
                        ("GET", ["messages", "sent"]) => GetMessages(request, m => m.Sender),
                        _ => (404, null)
                    };
                }
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentException)
            {
                (status, body) = (400, exception.Message);
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = body is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            string text = body == null ? "" : body as string ?? JsonConvert.SerializeObject(body, JsonSettings);
            response.Close(Encoding.UTF8.GetBytes(text), false);
        }

        private (int, object) SignIn(string name)
        {
            if (string.IsNullOrEmpty(name))
                return (400, "name missing");

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _namesByToken[token] = name;
            return (200, new { token });
        }

        private (int, object) Verify(string token)
        {
            if (token == null || !_namesByToken.TryGetValue(token, out string name))
                return (401, "unknown token");

            object role = _adminNames.Contains(name)
                ? new { name = "admin", permissions = new[] { "set_gamemode" } }
                : new { name = "player", permissions = new string[0] };
            return (200, new { username = name, role });
        }

        private static (int, object) Store(Dictionary<string, string> store, string worldId, string value)
        {
            if (string.IsNullOrEmpty(worldId) || value == null)
                return (400, "world id or value missing");

            store[worldId] = value;
            return (204, null);
        }

        private (int, object) AddMessage(StoredMessage message)
        {
            if (string.IsNullOrEmpty(message.Sender) || string.IsNullOrEmpty(message.Recipient) || message.Message == null)
                return (400, "sender, recipient or message missing");

            // Whole milliseconds, and always later than the previous message so every one has its own.
            DateTime now = DateTime.UtcNow;
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            if (now <= _lastTimestamp)
                now = _lastTimestamp.AddMilliseconds(1);
            _lastTimestamp = now;

            message.Timestamp = now;
            _messages.Add(message);
            return (204, null);
        }

        private (int, object) GetMessages(HttpListenerRequest request, Func<StoredMessage, string> player)
        {
            string name = request.QueryString["player"];
            if (string.IsNullOrEmpty(name) || !long.TryParse(request.QueryString["since"] ?? "0", out long since))
                return (400, "player or since missing");

            // Stored oldest first, so reversing gives newest first.
            return (200, _messages.Where(m => player(m) == name && new DateTimeOffset(m.Timestamp).ToUnixTimeMilliseconds() > since).Reverse().ToList());
        }

        private static JObject ReadJson(HttpListenerRequest request) => JObject.Parse(ReadBody(request));

        private static string ReadBody(HttpListenerRequest request) => new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

        private class StoredMessage
        {
            public string Sender { get; set; }
            public string Recipient { get; set; }
            public string Message { get; set; }
            public DateTime Timestamp { get; set; }
        }
    }
}
