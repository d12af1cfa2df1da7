/*
 * Runs the game as a host through TestGame and adds players on their own server connections. The
 * tests check joining and leaving, game modes, spectators, world changes sent to clients, saving
 * through the web service, checkpoints, jumping and spikes. Each test starts a fresh game, Dispose
 * resets the engine, and the static helpers read server-side players and the test world's log.
 * Messages a connection has received are drained with TakeReceived, so each read sees only what
 * arrived since the last one.
 */
using System;
using System.Linq;
using MyBlocks.Blocks;
using MyBlocks.Networking;
using PhoenixLib.RiptideNetworking;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class PlayerTests : IDisposable
    {
        public void Dispose() => Engine.Reset();

        /// <summary>
        /// The world with id "test", which TestGame.Join uses by default.
        /// </summary>
        private static WorldHandler TestWorld => WorldManager.Instance.GetWorldHandler("test");

        /// <summary>
        /// The server's own SharedPlayer for a client id, which can differ from the player object
        /// on a client.
        /// </summary>
        private static SharedPlayer ServerPlayer(ushort clientId) => ServerClient.GetClient(clientId).SharedPlayer;

        private static string[] LogKeys => TestWorld.World.WorldLog.LogMessages.Select(m => m.Message.Key).ToArray();

        /// <summary>
        /// Draining the connection means later calls see only spawns that arrive after this one.
        /// </summary>
        private static ushort[] Spawned(Connection connection)
        {
            return connection.TakeReceived().Where(m => m.Id == (ushort)ServerToClientId.PlayerSpawn).Select(m => m.GetUShort()).ToArray();
        }

        [Fact]
        public void AJoiningPlayerIsSpawnedForAllLoggedGetsTheIdListsAndTheOthersAndRejoinsWhereItLeft()
        {
            TestGame.Start("joan");
            Assert.Same(TestWorld.World, WorldManager.Instance.ActiveWorld);
            // The host's own join is logged as the first entry.
            Assert.Equal(new[] { "system_player_join" }, LogKeys);

            Connection bob = TestGame.Join("bob");
            Assert.Same(TestWorld, ServerClient.GetClient(bob.Id).ActiveWorldHandler);
            Assert.Equal("bob", Player.Players[bob.Id].Username);
            Assert.Equal(new[] { "system_player_join", "system_player_join" }, LogKeys);

            var received = bob.TakeReceived();
            // A joiner receives one id list per manager, in the order of ManagerDictionary's keys.
            Assert.Equal(IdentifiableManagerManager.ManagerDictionary.Keys, received.Where(m => m.Id == (ushort)ServerToClientId.IdentifiableIdList).Select(m => m.GetString()));
            var spawned = received.Where(m => m.Id == (ushort)ServerToClientId.PlayerSpawn).Select(m => m.GetUShort());
            // Bob's own spawn comes first, then the host's.
            Assert.Equal(new[] { bob.Id, Client.MyId }, spawned);

            ServerPlayer(bob.Id).transform.position = new Vector3(20.25f, 60);
            Server.Instance.DisconnectClient(bob.Id);
            // 0.1 s of frames lets the server handle the disconnect before the checks.
            TestGame.Run(0.1f);
            Assert.False(Player.Players.ContainsKey(bob.Id));
            Assert.Equal("system_player_left", LogKeys.Last());

            // Round-tripping through JSON shows that a player's last position is part of the saved
            // world. Rejoining then puts bob back at (20.25, 60).
            TestWorld.SetWorld(World.DeserializeWorldFromJson(World.SerializeWorldToJson(TestWorld.World)));
            Assert.Equal(new Vector3(20.25f, 60).ToString(), ServerPlayer(TestGame.Join("bob").Id).transform.position.ToString());
        }

        [Fact]
        public void ARequestedGameModeIsHonouredOnlyForANameWithSetGamemode()
        {
            // "admin" is the one name TestGame gives the web service when creating it. Only that
            // name gets the spectator mode it asks for, and bob falls back to the default.
            TestGame.Start("admin", "base:spectator");
            Connection bob = TestGame.Join("bob", "base:spectator");

            Assert.Same(BaseMod.GameModeSpectator, ServerPlayer(Client.MyId).GameMode);
            Assert.Same(BaseMod.GameModeDefault, ServerPlayer(bob.Id).GameMode);
        }

        [Fact]
        public void ASpectatorIsHalfTransparentSeenOnlyBySpectatorsAndNotLogged()
        {
            TestGame.Start("admin", "base:spectator");
            // A spectator's first material has alpha 0.5, and its join is not logged.
            Material material = Player.GetLocalPlayer().GetComponentsInChildren<Renderer>().First().materials[0];
            Assert.Equal(0.5f, material.color.a);
            Assert.Empty(LogKeys);

            Connection bob = TestGame.Join("bob");
            Connection otherSpectator = TestGame.Join("admin", "base:spectator");
            // The host is a spectator, so bob's spawns hold only bob, while another spectator does
            // receive the host.
            Assert.Equal(new[] { bob.Id }, Spawned(bob));
            Assert.Contains(Client.MyId, Spawned(otherSpectator));

            Player.GetLocalPlayer().SharedPlayer.SetGameMode(BaseMod.GameModeDefault);
            // Leaving spectator mode sets alpha back to 1 on the same material.
            Assert.Equal(1f, material.color.a);
        }

        [Fact]
        public void WorldChangesReachTheOtherPlayersAndTheOwnerIsStoredByTheWebService()
        {
            TestGame.Start("joan");
            Connection bob = TestGame.Join("bob");
            // Drains the join traffic so only the changes below are read.
            bob.TakeReceived();
            World world = TestWorld.World;
            var position = new Vector2Int(1, 1);

            world.SetOwner("bob");
            world.SetBackground("night");
            world.SetPanel(position, BaseMod.PanelNone);
            world.SetBlock(position, BaseMod.BlockStone);
            world.SetBlockState(position, new BlockState(1));
            world.UpdateBlock(position);
            world.Log(new PhoenixLib.Localization.LocalizedString("hello"));

            var received = bob.TakeReceived();
            // Bob receives one message per change, in the order the changes were made.
            Assert.Equal(new[] { ServerToClientId.OwnerChange, ServerToClientId.BackgroundChange, ServerToClientId.BackPanelChange, ServerToClientId.BlockChange,
                ServerToClientId.BlockStateChange, ServerToClientId.BlockUpdate, ServerToClientId.WorldLogEntry }, received.Select(m => (ServerToClientId)m.Id));
            Assert.Equal("bob", received[0].GetString());
            // A block change carries x, y and the block's index as ints, followed by a fourth int
            // that is 0 here.
            Assert.Equal((1, 1, BaseMod.BlockStone.Index, 0), (received[3].GetInt(), received[3].GetInt(), received[3].GetInt(), received[3].GetInt()));
            // The owner reaches the web service asynchronously, so the test polls until it
            // arrives.
            TestGame.RunUntil(() => TestGame.WebApi.GetWorldOwner("test") == "bob");
        }

        [Fact]
        public void TheWorldIsSavedToTheWebServiceWhenSetAndOnAutosave()
        {
            TestGame.Start("joan");
            // Waits for the first save, so the later check is not satisfied by it.
            TestGame.RunUntil(() => TestGame.WebApi.GetWorldData("test") != null);

            var position = new Vector2Int(0, 99);
            TestWorld.World.SetBlock(position, BaseMod.BlockStone);
            // One frame of AutoSaveInterval triggers an autosave that includes the stone.
            Engine.RunFrame(WorldHandler.AutoSaveInterval);
            TestGame.RunUntil(() => World.DeserializeWorldFromJson(TestGame.WebApi.GetWorldData("test")).GetBlockDefinition(position) == BaseMod.BlockStone);
        }

        [Fact]
        public void CheckpointsSetTheRespawnPointShowTheLocalOneUntilRemovedAndResetItsPlayersWhenBrokenByTheLastHitter()
        {
            TestGame.Start("joan");
            Connection bob = TestGame.Join("bob");
            World world = TestWorld.World;
            var first = new Vector2Int(10, 90);
            var second = new Vector2Int(12, 90);
            world.SetBlock(first, BaseMod.BlockCheckpoint);
            world.SetBlock(second, BaseMod.BlockCheckpoint);
            SharedPlayer joan = ServerPlayer(Client.MyId);

            // Standing in a checkpoint's cell (x 10.5 in cell 10) activates it, and the 0.1 s run
            // lets the server notice.
            joan.transform.position = new Vector3(10.5f, 90);
            TestGame.Run(0.1f);
            joan.transform.position = new Vector3(12.5f, 90);
            ServerPlayer(bob.Id).transform.position = new Vector3(12.5f, 90);
            TestGame.Run(0.1f);
            // Both players touched the second checkpoint last, so it is their respawn point. It is
            // the only active one, which shows the local player's current checkpoint.
            Assert.Equal((second, second), (joan.CustomRespawnPosition, ServerPlayer(bob.Id).CustomRespawnPosition));
            Assert.False(((CheckpointBlock)world.GetBlockData(first).FunctionalBlock).IsActive);
            Assert.True(((CheckpointBlock)world.GetBlockData(second).FunctionalBlock).IsActive);

            CheckpointBlock removed = (CheckpointBlock)world.GetBlockData(second).FunctionalBlock;
            WorldDamageHandler.DamageData damage = null;
            TestWorld.DamageHandler.BlockDamageUpdated += d => damage = d;
            // Each punch must succeed, and bob's second punch breaks the block.
            Assert.True(TestWorld.PunchBlock(second, joan));
            Assert.True(TestWorld.PunchBlock(second, ServerPlayer(bob.Id)));
            Assert.Same(BaseMod.BlockAir, world.GetBlockDefinition(second));
            Assert.Same(ServerPlayer(bob.Id), damage.GetLastHitPlayer());
            // Breaking the checkpoint clears the respawn point of every player who used it, and
            // bob is recorded as the last hitter.
            Assert.Equal((null, null), (joan.CustomRespawnPosition, ServerPlayer(bob.Id).CustomRespawnPosition));

            joan.transform.position = new Vector3(10.5f, 90);
            TestGame.Run(0.1f);
            Assert.True(((CheckpointBlock)world.GetBlockData(first).FunctionalBlock).IsActive);
            // The removed block's object still reports IsActive as true after it is broken.
            Assert.True(removed.IsActive);
        }

        [Fact]
        public void TheLocalPlayerJumpsOnTheJumpKeyOnlyWhenGrounded()
        {
            TestGame.Start("jim");
            Player player = Player.GetLocalPlayer();
            Animator animator = player.GetComponentsInChildren<Animator>().Single();

            Input.PressKey(KeyCode.Space);
            Engine.RunFrame(TestGame.FrameTime);
            Assert.True(animator.GetBool("jump"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"));

            // Lifting the player 5 units takes it off the ground, so Space no longer sets "jump".
            player.transform.position += new Vector3(0, 5);
            Input.PressKey(KeyCode.Space);
            Engine.RunFrame(TestGame.FrameTime);
            Assert.False(animator.GetBool("jump"));
        }

        [Fact]
        public void SpikesKillAPlayerOnceWhenItEntersAndNotAgainWhileItStays()
        {
            TestGame.Start("joan");
            SharedPlayer joan = ServerPlayer(Client.MyId);
            // Spikes at the spawn point mean a respawned player lands on them again.
            TestWorld.World.SetBlock(TestWorld.World.SpawnPoint, BaseMod.BlockSpikes);

            TestGame.Run(0.1f);
            Assert.True(joan.IsDead);
            // After RespawnDelay the player is alive on the spikes and stays alive for 0.5 s more,
            // since only entering them kills.
            TestGame.Run(SharedPlayer.RespawnDelay);
            Assert.False(joan.IsDead);
            TestGame.Run(0.5f);
            Assert.False(joan.IsDead);
        }
    }
}
