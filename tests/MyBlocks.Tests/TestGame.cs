using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using MyBlocks.Networking;
using MyBlocks.WebAPI;
using PhoenixLib.RiptideNetworking;
using UnityEngine;
using WebApi;
using Xunit;

namespace MyBlocks.Tests
{
    /// <summary>
    /// The game as the host starts it, against one web service stand-in for the whole test run.
    /// </summary>
    internal static class TestGame
    {
        public const float FrameTime = 0.02f;

        private static readonly Lazy<WebApiServer> _webApi = new Lazy<WebApiServer>(() =>
        {
            var server = new WebApiServer(FreePort(), new[] { "admin" });
            server.Start();
            return server;
        });

        public static WebApiServer WebApi => _webApi.Value;

        /// <summary>
        /// Builds the game's scene for the player and runs it until the player has joined the test
        /// world.
        /// </summary>
        public static void Start(string username, string requestedGameModeId = "")
        {
            Engine.Reset();
            GameScene.Build(WebApi.BaseAddress, username, requestedGameModeId);
            RunUntil(() => Player.GetLocalPlayer() != null);
        }

        /// <summary>
        /// Another player, signed in through the web service, logged in on its own connection.
        /// </summary>
        public static Connection Join(string username, string requestedGameModeId = "", string worldId = "test")
        {
            string token = null;
            _ = WebAPIManager.Instance.SignIn(username, t => token = t, (status, error) => throw new InvalidOperationException(error));
            RunUntil(() => token != null);

            Connection connection = Server.Instance.Connect();
            Message login = Message.Create(MessageSendMode.Reliable, ClientToServerId.Login);
            login.AddString(token);
            login.AddString(requestedGameModeId);
            login.AddString(worldId);
            connection.Send(login);
            RunUntil(() => ServerClient.GetClient(connection.Id)?.ActiveWorldHandler != null);
            Engine.RunFrame(FrameTime);
            return connection;
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void RunUntil(Func<bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(20), "Timed out");
                Engine.RunFrame(FrameTime);
                Thread.Sleep(1);
            }
        }

        public static void Run(float seconds)
        {
            for (float time = 0; time < seconds; time += FrameTime)
                Engine.RunFrame(FrameTime);
        }

        /// <summary>
        /// What the action writes to the console (the game's log).
        /// </summary>
        public static string Log(Action action)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
