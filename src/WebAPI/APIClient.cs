using System;
using System.Net;
using System.Threading.Tasks;
using PhoenixLib.Utils;

namespace MyBlocks.WebAPI
{
    public class APIClient : Singleton<APIClient>
    {
        public string Username { get; private set; }
        public string Token { get; private set; }
        public Task SignIn(string username, Action onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
    }
}
