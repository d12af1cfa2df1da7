/*
 * Runs a local WebApiServer and points a WebAPIManager at it. The test checks that a sent private
 * message comes back with a UTC timestamp, that callbacks run on the thread driving the frames,
 * and that a stopped server yields a ServiceUnavailable failure. Call turns the callback-style
 * requests into blocking calls by running frames until a callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MyBlocks.WebAPI;
using UnityEngine;
using WebApi;
using Xunit;

namespace MyBlocks.Tests
{
    public class WebApiTests
    {
        [Fact]
        public void MessagesComeWithUtcTimesCallbacksRunOnTheGameThreadAndADownServiceFails()
        {
            Engine.Reset();
            using WebApiServer server = new WebApiServer(TestGame.FreePort(), null);
            server.Start();
            WebAPIManager web = new GameObject("Web").AddComponent<WebAPIManager>();
            web.SetBaseAddress(server.BaseAddress);

            Call<bool>((done, failed) => web.ServerSendPrivateMessage("alice", "bob", "hi", () => done(true), failed));
            // Bob's received list, read from index 0, must hold exactly the one message just sent;
            // Single fails on any other count.
            APIChatMessage received = Call<List<APIChatMessage>>((done, failed) => web.ServerGetReceivedMessages("bob", 0, done, failed)).Single();
            Assert.Equal(DateTimeKind.Utc, received.Timestamp.Kind);

            server.Stop();
            // After Stop, Call wraps the failure callback's status in an HttpRequestException,
            // whose StatusCode must be 503.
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
            // Each callback stores its result or failure together with the current thread id; a
            // non-null thread id is the signal that the request has finished.
            start(value => (result, callbackThread) = (value, Environment.CurrentManagedThreadId),
                (status, body) => (failure, callbackThread) = (new HttpRequestException(body, null, status), Environment.CurrentManagedThreadId));

            TestGame.RunUntil(() => callbackThread != null);

            // The callback must have run on this thread, the same one that runs the frames.
            Assert.Equal(Environment.CurrentManagedThreadId, callbackThread);
            return failure == null ? result : throw failure;
        }
    }
}
