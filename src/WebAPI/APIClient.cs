using System;
using System.Net;
using System.Threading.Tasks;
using PhoenixLib.Utils;

namespace MyBlocks.WebAPI
{
    /// <summary>
    /// The local player's session with the web service: the name signed in with and its token.
    /// </summary>
    public class APIClient : Singleton<APIClient>
    {
        /// <summary>
        /// The name of the signed-in player, or null before sign-in.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// The session token from the last sign-in, or null before sign-in.
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// Signs the player in through the WebAPIManager and keeps the name and token before
        /// calling onComplete.
        /// </summary>
        public Task SignIn(string username, Action onComplete, Action<HttpStatusCode, string> onFailed)
        {
            return WebAPIManager.Instance.SignIn(username, token =>
            {
                Username = username;
                Token = token;
                onComplete();
            }, onFailed);
        }
    }
}
