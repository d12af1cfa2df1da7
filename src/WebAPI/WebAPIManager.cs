using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using PhoenixLib.Utils;

namespace MyBlocks.WebAPI
{
    public class WebAPIManager : SingletonBehaviour<WebAPIManager>
    {
        public void SetBaseAddress(string baseAddress) => throw new NotImplementedException();
        public Task SignIn(string username, Action<string> onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerVerifyToken(string token, Action<VerificationData> onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerSaveWorldData(string worldId, string worldDataJson, Action onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerSetWorldOwner(string worldId, string owner, Action onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerSendPrivateMessage(string playerId, string receiverId, string message, Action onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerGetReceivedMessages(string playerId, long sinceMilliseconds, Action<List<APIChatMessage>> onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();
        public Task ServerGetSentMessages(string playerId, long sinceMilliseconds, Action<List<APIChatMessage>> onComplete, Action<HttpStatusCode, string> onFailed) => throw new NotImplementedException();

        public class VerificationData
        {
            public string Username { get; }
            public Role Role { get; }
        }

        public class Role
        {
            public bool HasPermission(string permission) => throw new NotImplementedException();
        }
    }
}
