using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MyBlocks.Utils;
using MyBlocks.WebAPI;
using UnityEngine;
using WebApi;
using Xunit;

namespace MyBlocks.Tests
{
    public class WebApiTests
    {
        [Fact]
        public void SignInVerifyMessagesAndWorldsGoThroughTheWebService()
        {
            Engine.Reset();
            using WebApiServer server = new WebApiServer(TestGame.FreePort(), new[] { "alice" });
            server.Start();
            WebAPIManager web = new GameObject("Web").AddComponent<WebAPIManager>();
            web.SetBaseAddress(server.BaseAddress);

            string aliceToken = Call<string>((done, failed) => web.SignIn("alice", done, failed));
            string bobToken = Call<string>((done, failed) => web.SignIn("bob", done, failed));
            WebAPIManager.VerificationData alice = Call<WebAPIManager.VerificationData>((done, failed) => web.ServerVerifyToken(aliceToken, done, failed));
            WebAPIManager.VerificationData bob = Call<WebAPIManager.VerificationData>((done, failed) => web.ServerVerifyToken(bobToken, done, failed));
            Assert.Equal(("alice", true), (alice.Username, alice.Role.HasPermission("set_gamemode")));
            Assert.Equal(("bob", false), (bob.Username, bob.Role.HasPermission("set_gamemode")));
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<HttpRequestException>(() => Call<WebAPIManager.VerificationData>((done, failed) => web.ServerVerifyToken("nope", done, failed))).StatusCode);

            Call<bool>((done, failed) => web.ServerSendPrivateMessage("alice", "bob", "first", () => done(true), failed));
            Call<bool>((done, failed) => web.ServerSendPrivateMessage("alice", "bob", "second", () => done(true), failed));
            List<APIChatMessage> received = Call<List<APIChatMessage>>((done, failed) => web.ServerGetReceivedMessages("bob", 0, done, failed));
            List<APIChatMessage> sent = Call<List<APIChatMessage>>((done, failed) => web.ServerGetSentMessages("alice", 0, done, failed));
            Assert.Equal(new[] { "second", "first" }, received.Select(m => m.Message));
            Assert.Equal(new[] { "second", "first" }, sent.Select(m => m.Message));
            Assert.True(received[0].Timestamp > received[1].Timestamp);
            Assert.Equal(DateTimeKind.Utc, received[0].Timestamp.Kind);
            long since = received[1].Timestamp.ToMilliseconds();
            Assert.Equal(new[] { "second" }, Call<List<APIChatMessage>>((done, failed) => web.ServerGetReceivedMessages("bob", since, done, failed)).Select(m => m.Message));
            Assert.Empty(Call<List<APIChatMessage>>((done, failed) => web.ServerGetSentMessages("alice", received[0].Timestamp.ToMilliseconds(), done, failed)));
            Assert.Empty(Call<List<APIChatMessage>>((done, failed) => web.ServerGetReceivedMessages("alice", 0, done, failed)));

            Call<bool>((done, failed) => web.ServerSaveWorldData("my world", "{\"size\":[100,40]}", () => done(true), failed));
            Call<bool>((done, failed) => web.ServerSetWorldOwner("my world", "bob", () => done(true), failed));
            Assert.Equal("{\"size\":[100,40]}", server.GetWorldData("my world"));
            Assert.Equal("bob", server.GetWorldOwner("my world"));

            server.Stop();
            Assert.Equal(HttpStatusCode.ServiceUnavailable, Assert.Throws<HttpRequestException>(() => Call<string>((done, failed) => web.SignIn("carol", done, failed))).StatusCode);
            Engine.Reset();
        }

        /// <summary>
        /// Starts a request and runs frames until one of its callbacks has run, on this thread inside a
        /// frame as in Unity; a failure is thrown as an HttpRequestException carrying the status code.
        /// </summary>
        private static T Call<T>(Action<Action<T>, Action<HttpStatusCode, string>> start)
        {
            Engine.RunFrame(0.02f);
            int? callbackThread = null;
            T result = default;
            HttpRequestException failure = null;
            start(value => (result, callbackThread) = (value, Environment.CurrentManagedThreadId),
                (status, body) => (failure, callbackThread) = (new HttpRequestException(body, null, status), Environment.CurrentManagedThreadId));

            TestGame.RunUntil(() => callbackThread != null);

            Assert.Equal(Environment.CurrentManagedThreadId, callbackThread);
            return failure == null ? result : throw failure;
        }
    }
}
