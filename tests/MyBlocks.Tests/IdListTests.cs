/*
 * Checks how a client applies an id list from the server. Each test changes the server's
 * GameModeManager, builds the message with PrepareIdListMessage, and reloads mods so the manager
 * holds only BaseMod's registrations again, as a client would. Deliver then sends the message
 * through a local server to a connected client. The constructor and Dispose both reload mods, so
 * each test starts and ends with BaseMod's modes in their registration order.
 */
using System;
using MyBlocks.Networking;
using PhoenixLib.RiptideNetworking;
using Xunit;

namespace MyBlocks.Tests
{
    public class IdListTests : IDisposable
    {
        public IdListTests()
        {
            ModLoader.Instance.ReloadMods();
        }

        public void Dispose()
        {
            ModLoader.Instance.ReloadMods();
        }

        [Fact]
        public void ClientHandler_TakesTheServersOrder_WithNullForAnUnknownId()
        {
            // The server knows one game mode more and lists them in reverse; the client has BaseMod's.
            GameModeManager gameModes = GameModeManager.Instance;
            gameModes.Register(new GameMode(new Identifier("test:unknown")));
            // After registering, the list is [default, spectator, unknown]; reversing gives
            // [unknown, spectator, default], the order the message carries.
            gameModes.ItemList.Reverse();
            Message serverList = gameModes.PrepareIdListMessage();
            // The message is already built, so reloading only resets the receiving side. It must
            // happen before Deliver, or the client would already know the unknown mode.
            ModLoader.Instance.ReloadMods();

            Deliver(serverList);

            // Index 0 names a mode the client lacks, so that slot becomes null, and BaseMod's
            // modes take the server's indices 1 and 2.
            Assert.Equal(new[] { null, BaseMod.GameModeSpectator, BaseMod.GameModeDefault }, gameModes.GameModeList);
            Assert.Equal(1, BaseMod.GameModeSpectator.Index);
            Assert.Equal(2, BaseMod.GameModeDefault.Index);
        }

        [Fact]
        public void ClientHandler_IgnoresAnUnknownManagerAndAnEmptyList()
        {
            GameModeManager gameModes = GameModeManager.Instance;
            // Clearing first makes PrepareIdListMessage produce a list with no ids.
            gameModes.Clear();
            Message emptyList = gameModes.PrepareIdListMessage();
            ModLoader.Instance.ReloadMods();
            Message unknownManager = Message.Create(MessageSendMode.Reliable, ServerToClientId.IdentifiableIdList)
                .Add("No Such Manager").Add(new[] { "base:spectator" });

            Deliver(emptyList, unknownManager);

            // Neither the empty list nor a manager name that matches no registered manager may
            // change the client's own order.
            Assert.Equal(new[] { BaseMod.GameModeDefault, BaseMod.GameModeSpectator }, gameModes.GameModeList);
        }

        /// <summary>
        /// Sends the messages from a server to a connected client and lets the client handle them.
        /// </summary>
        private static void Deliver(params Message[] messages)
        {
            // The server is started before the client connects, and all messages are queued before
            // the single client.Update that handles them.
            var server = new Server();
            server.Start();
            var client = new Client();
            client.Connect();
            try
            {
                foreach (Message message in messages)
                    Server.Instance.Send(message, Client.MyId);
                client.Update();
            }
            finally
            {
                // The finally block disconnects the client and stops the server even when sending
                // or handling throws.
                client.Disconnect();
                server.Stop();
            }
        }
    }
}
