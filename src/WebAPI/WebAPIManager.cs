using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks.WebAPI
{
    /// <summary>
    /// Talks HTTP and JSON to the game's web service at the base address the host sets. Every call
    /// reports through its callbacks, which run where the awaits resume (the frame loop): a
    /// non-success status gives onFailed(status, body), an exception such as a refused connection
    /// gives onFailed(ServiceUnavailable, message).
    /// </summary>
    public class WebAPIManager : SingletonBehaviour<WebAPIManager>
    {
        #region Fields

        private static readonly HttpClient _httpClient = new HttpClient();

        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        [SerializeField] private string _baseAddress;
        #endregion


        #region Properties

        public override bool KeepAliveBetweenScenes => true;
        #endregion

        #region Methods

        /// <summary>
        /// Sets the address of the web service, such as http://127.0.0.1:5000/.
        /// </summary>
        public void SetBaseAddress(string baseAddress)
        {
            _baseAddress = baseAddress;
        }

        /// <summary>
        /// Signs a player in by name and hands the new session token to onComplete.
        /// </summary>
        public async Task SignIn(string username, Action<string> onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send<JObject>(HttpMethod.Post, "auth/signin", JsonConvert.SerializeObject(new { name = username }),
                result => onComplete((string)result["token"]), onFailed);
        }

        /// <summary>
        /// Asks the web service whose token this is; onComplete gets the name and role.
        /// </summary>
        public async Task ServerVerifyToken(string token, Action<VerificationData> onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send(HttpMethod.Get, "auth/verify?token=" + Uri.EscapeDataString(token ?? ""), null, onComplete, onFailed);
        }

        /// <summary>
        /// Stores the world's JSON in the web service.
        /// </summary>
        public async void ServerSaveWorldData(string worldId, string worldDataJson, Action onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send<object>(HttpMethod.Put, $"worlds/{Uri.EscapeDataString(worldId)}/data", worldDataJson, _ => onComplete(), onFailed);
        }

        /// <summary>
        /// Stores the world's owner in the web service.
        /// </summary>
        public async void ServerSetWorldOwner(string worldId, string owner, Action onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send<object>(HttpMethod.Put, $"worlds/{Uri.EscapeDataString(worldId)}/owner",
                JsonConvert.SerializeObject(new { owner }), _ => onComplete(), onFailed);
        }

        /// <summary>
        /// Stores a private message from playerId to receiverId; the web service stamps its time.
        /// </summary>
        public async void ServerSendPrivateMessage(string playerId, string receiverId, string message, Action onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send<object>(HttpMethod.Post, "messages",
                JsonConvert.SerializeObject(new { sender = playerId, recipient = receiverId, message }), _ => onComplete(), onFailed);
        }

        /// <summary>
        /// Gets the private messages sent to the player after sinceMilliseconds (Unix epoch), newest first.
        /// </summary>
        public async Task ServerGetReceivedMessages(string playerId, long sinceMilliseconds, Action<List<APIChatMessage>> onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send(HttpMethod.Get, $"messages/received?player={Uri.EscapeDataString(playerId)}&since={sinceMilliseconds}", null, onComplete, onFailed);
        }

        /// <summary>
        /// Gets the private messages the player sent after sinceMilliseconds (Unix epoch), newest first.
        /// </summary>
        public async Task ServerGetSentMessages(string playerId, long sinceMilliseconds, Action<List<APIChatMessage>> onComplete, Action<HttpStatusCode, string> onFailed)
        {
            await Send(HttpMethod.Get, $"messages/sent?player={Uri.EscapeDataString(playerId)}&since={sinceMilliseconds}", null, onComplete, onFailed);
        }

        /// <summary>
        /// Sends one request and reads the answer as T. The callbacks are called outside the try, so
        /// an exception in one of them is not reported as a failed request.
        /// </summary>
        private async Task Send<T>(HttpMethod method, string path, string json, Action<T> onComplete, Action<HttpStatusCode, string> onFailed)
        {
            bool succeeded = false;
            T result = default;
            HttpStatusCode statusCode;
            string body;

            try
            {
                using HttpRequestMessage request = new HttpRequestMessage(method, _baseAddress?.TrimEnd('/') + "/" + path);
                if (json != null)
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                using HttpResponseMessage response = await _httpClient.SendAsync(request);
                statusCode = response.StatusCode;
                body = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    result = JsonConvert.DeserializeObject<T>(body, _jsonSettings);
                    succeeded = true;
                }
            }
            catch (Exception exception)
            {
                statusCode = HttpStatusCode.ServiceUnavailable;
                body = exception.Message;
            }

            if (succeeded)
                onComplete(result);
            else
                onFailed(statusCode, body);
        }
        #endregion

        /// <summary>
        /// Who a session token belongs to, as the web service verified it.
        /// </summary>
        public class VerificationData
        {
            /// <summary>
            /// Filled from the web service's answer.
            /// </summary>
            public VerificationData(string username, Role role)
            {
                Username = username;
                Role = role;
            }

            /// <summary>
            /// The name the token was signed in with.
            /// </summary>
            public string Username { get; }

            /// <summary>
            /// The player's role and its permissions.
            /// </summary>
            public Role Role { get; }
        }

        /// <summary>
        /// A named set of permissions, such as set_gamemode.
        /// </summary>
        public class Role
        {
            /// <summary>
            /// Filled from the web service's answer.
            /// </summary>
            public Role(string name, string[] permissions)
            {
                Name = name;
                Permissions = permissions ?? Array.Empty<string>();
            }

            /// <summary>
            /// The role's name, such as admin or player.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The permissions the role holds.
            /// </summary>
            public IReadOnlyList<string> Permissions { get; }

            /// <summary>
            /// Whether the role holds the permission.
            /// </summary>
            public bool HasPermission(string permission)
            {
                return Permissions.Contains(permission);
            }
        }
    }
}
