/*
 * Exercises worlds end to end: chunk renderer clusters and their reuse, JSON round trips, punch
 * damage and healing, and the pooled damage overlay. It also covers the handler's tick loop and
 * unloading, loading or generating the test world, background selection, and block outline
 * drawing. xUnit builds a new instance per test, so each test starts from a reset engine and a
 * freshly built WorldManager. Dispose stops any running server and resets the engine again, so
 * tests that start a Server or a TestGame do not affect the next test. Time is advanced only
 * through Engine.RunFrame or TestGame.Run, so timed effects such as healing and unloading are
 * checked at exact boundaries.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using MyBlocks.Blocks;
using Newtonsoft.Json;
using PhoenixLib.Localization;
using PhoenixLib.RiptideNetworking;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class WorldTests : IDisposable
    {
        private readonly WorldManager _worldManager;

        public WorldTests()
        {
            Engine.Reset();
            // Reading ModLoader.Instance makes sure the loader exists before BuildWorldManager
            // runs; the value itself is discarded.
            _ = ModLoader.Instance;
            _worldManager = GameScene.BuildWorldManager();
        }

        public void Dispose()
        {
            // Server.Instance is null when the test started no server, so the stop is
            // null-conditional.
            Server.Instance?.Stop();
            Engine.Reset();
        }

        [Fact]
        public void TheRendererKeepsAClusterPerChunk32UnitsApartAndReusesThemForAnotherWorld()
        {
            WorldHandler handler = _worldManager.CreateWorldHandler(new World("a", new Vector2Int(100, 40)));
            ChunkRendererCluster[] clusters = handler.GetComponentsInChildren<ChunkRendererCluster>();

            // A 100 x 40 world in 32-unit chunks needs ceil(100/32) = 4 columns and ceil(40/32) =
            // 2 rows, giving 8 clusters.
            Assert.Equal(8, clusters.Length);
            ChunkRendererCluster cluster = clusters.Single(c => c.name == "Chunk [3, 1]");
            // Chunk [3, 1] sits at (3 × 32, 1 × 32) = (96, 32); positions are compared as strings
            // so that Vector3's rounded formatting decides equality.
            Assert.Equal(new Vector3(96, 32, 0).ToString(), cluster.transform.localPosition.ToString());
            Assert.Same(handler.World.Chunks[3][1], cluster.Chunk);
            Assert.False(cluster.IsRendering);

            handler.SetRendering(true);
            Assert.All(clusters, c => Assert.True(c.IsRendering));

            var other = new World("b", new Vector2Int(64, 32));
            // A 64 x 32 world needs 2 × 1 chunks, so SetWorld must rebind two of the existing
            // clusters to the new chunks, and the others must drop out of the active children.
            handler.SetWorld(other);
            ChunkRendererCluster[] active = handler.GetComponentsInChildren<ChunkRendererCluster>();
            Assert.Equal(2, active.Length);
            Assert.All(active, c => Assert.Contains(c, clusters));
            Assert.Same(other.Chunks[1][0], active.Single(c => c.name == "Chunk [1, 0]").Chunk);
        }

        [Fact]
        public void AWorldRoundTripsThroughJson()
        {
            var world = new World("round", new Vector2Int(40, 40));
            world.SetBlock(new Vector2Int(1, 2), BaseMod.BlockStone, new BlockState(1));
            world.SetBlock(new Vector2Int(3, 4), BaseMod.BlockCheckpoint);
            world.SetPanel(new Vector2Int(1, 2), BaseMod.PanelDirt);
            world.SetOwner("ann");
            world.SetBackground("night");
            world.SetSpawnPoint(new Vector2Int(5, 6));
            world.Log(new LocalizedString("system_player_join"));

            World loaded = World.DeserializeWorldFromJson(World.SerializeWorldToJson(world));

            Assert.Equal(world.Size, loaded.Size);
            Assert.Same(BaseMod.BlockStone, loaded.GetBlockDefinition(new Vector2Int(1, 2)));
            // The BlockState(1) given when placing the stone must come back as Rotation 1.
            Assert.Equal(1, loaded.GetBlockData(new Vector2Int(1, 2)).State.Rotation);
            // The checkpoint's functional block must be rebuilt on load as a CheckpointBlock.
            Assert.IsType<CheckpointBlock>(loaded.GetBlockData(new Vector2Int(3, 4)).FunctionalBlock);
            // (39, 39) is the far corner of the 40 x 40 world and was never set, so unset cells
            // load as air, and the unset panel at (2, 2) loads as none.
            Assert.Same(BaseMod.BlockAir, loaded.GetBlockDefinition(new Vector2Int(39, 39)));
            Assert.Same(BaseMod.PanelDirt, loaded.GetPanel(new Vector2Int(1, 2)));
            Assert.Same(BaseMod.PanelNone, loaded.GetPanel(new Vector2Int(2, 2)));
            Assert.Equal(("ann", "night", new Vector2Int(5, 6)), (loaded.Owner, loaded.BackgroundId, loaded.SpawnPoint));
            Assert.Equal("system_player_join", loaded.WorldLog.LogMessages.Single().Message.Key);
        }

        [Fact]
        public void PunchesDamageBlocksAndPanelsUntilTheyBreakAtTheirHardnessAndDamageLeftAloneHeals()
        {
            var world = new World("damage", new Vector2Int(32, 32));
            var position = new Vector2Int(1, 1);
            world.SetBlock(position, BaseMod.BlockStone);
            world.SetPanel(position, BaseMod.PanelDirt);
            world.SetBlock(new Vector2Int(2, 1), BaseMod.BlockStone);
            WorldDamageHandler damage = _worldManager.CreateWorldHandler(world).DamageHandler;
            new Server().Start();

            // Each punch short of the stone's hardness raises the damage by one and leaves the
            // block in place. The punch that reaches the hardness turns it into air, and a further
            // punch on air returns null.
            for (int punch = 1; punch < BaseMod.BlockStone.Hardness; punch++)
                Assert.Equal(punch, damage.PlayerPunchBlock(1, position).Damage);
            Assert.Same(BaseMod.BlockStone, world.GetBlockDefinition(position));
            damage.PlayerPunchBlock(1, position);
            Assert.Same(BaseMod.BlockAir, world.GetBlockDefinition(position));
            Assert.Null(damage.PlayerPunchBlock(1, position));

            // Two punches break the dirt panel, after which punching the empty panel slot returns
            // null.
            damage.PlayerPunchPanel(1, position);
            damage.PlayerPunchPanel(1, position);
            Assert.Same(BaseMod.PanelNone, world.GetPanel(position));
            Assert.Null(damage.PlayerPunchPanel(1, position));

            damage.PlayerPunchBlock(1, new Vector2Int(2, 1));
            // Damage heals only once HealDelay has passed: one unit short, the block is still
            // listed, and one more unit clears it.
            Engine.RunFrame(WorldDamageHandler.HealDelay - 1);
            Assert.Single(damage.DamagedBlocks);
            Engine.RunFrame(1);
            Assert.Empty(damage.DamagedBlocks);
        }

        [Fact]
        public void TheOverlayShowsAPooledRendererPerDamagedBlockAndPanelAndRedrawsWhenRenderingReturns()
        {
            var world = new World("overlay", new Vector2Int(32, 32));
            world.SetBlock(new Vector2Int(1, 1), BaseMod.BlockStone);
            world.SetPanel(new Vector2Int(1, 1), BaseMod.PanelDirt);
            world.SetBlock(new Vector2Int(5, 2), BaseMod.BlockStone);
            WorldHandler handler = _worldManager.CreateWorldHandler(world);
            handler.SetRendering(true);
            new Server().Start();

            // Two punches on the block and one on the panel leave two damaged entries at (1, 1),
            // each drawn by its own renderer.
            handler.DamageHandler.PlayerPunchBlock(1, new Vector2Int(1, 1));
            handler.DamageHandler.PlayerPunchBlock(1, new Vector2Int(1, 1));
            handler.DamageHandler.PlayerPunchPanel(1, new Vector2Int(1, 1));
            BlockDamageRenderer[] renderers = handler.GetComponentsInChildren<BlockDamageRenderer>();
            Assert.Equal(2, renderers.Length);
            Sprite secondStage = TextureManager.Instance.GetSprite(TextureManager.TextureType.Transparent, "damage_1");
            // Both renderers show the damage_1 sprite, even though the block took two punches and
            // the panel took one.
            Assert.All(renderers, r => Assert.Same(secondStage, r.GetComponent<SpriteRenderer>().sprite));

            // After healing, no renderer stays active. The next damaged block takes one of the
            // pooled renderers and moves it to (5, 2).
            Engine.RunFrame(WorldDamageHandler.HealDelay);
            Assert.Empty(handler.GetComponentsInChildren<BlockDamageRenderer>());
            handler.DamageHandler.PlayerPunchBlock(1, new Vector2Int(5, 2));
            BlockDamageRenderer reused = handler.GetComponentsInChildren<BlockDamageRenderer>().Single();
            Assert.Contains(reused, renderers);
            Assert.Equal(new Vector3(5, 2, 0).ToString(), reused.transform.localPosition.ToString());

            // Turning rendering off hides the overlay, and turning it back on redraws it from the
            // damage still recorded.
            handler.SetRendering(false);
            Assert.Empty(handler.GetComponentsInChildren<BlockDamageRenderer>());
            handler.SetRendering(true);
            Assert.Equal(new Vector3(5, 2, 0).ToString(), handler.GetComponentsInChildren<BlockDamageRenderer>().Single().transform.localPosition.ToString());
        }

        [Fact]
        public void AHandlerTicks20ASecondPausesOnTStepsOnGDropsABacklogAndUnloadsWithoutPlayers()
        {
            TestGame.Start("tick");
            World world = WorldManager.Instance.GetWorldHandler("test").World;
            var counter = new BlockDefinition(new Identifier("test:counter"));
            counter.SetFunctionalBlockType(typeof(TickCounter));
            // TickCounter counts trigger enter and stay calls, so placing it on the spawn point
            // turns the trigger calls there into a tick count.
            world.SetBlock(world.SpawnPoint, counter);
            // Ticks is static, so it is zeroed after the world starts and before counting begins.
            TickCounter.Ticks = 0;

            // 100 frames of 0.01 s cover one second, so at 20 ticks a second the count should be
            // about 20, with one either way allowed for frame boundaries.
            for (int frame = 0; frame < 100; frame++)
                Engine.RunFrame(0.01f);
            Assert.InRange(TickCounter.Ticks, 19, 21);

            // T pauses the tick loop and G steps it once, so across the two seconds only the
            // single stepped tick is counted.
            Input.PressKey(KeyCode.T);
            int ticks = TickCounter.Ticks;
            TestGame.Run(1);
            Input.PressKey(KeyCode.G);
            TestGame.Run(1);
            Assert.Equal(ticks + 1, TickCounter.Ticks);

            Input.PressKey(KeyCode.T);
            Engine.RunFrame(0.01f);
            // After unpausing with T, a single 6.05-second frame builds a backlog; the handler
            // must log that it skips 120 ticks instead of running them.
            Assert.Contains("Skipping 120 ticks", TestGame.Log(() => Engine.RunFrame(6.05f)));

            WorldHandler empty = WorldManager.Instance.CreateWorldHandler(new World("empty", new Vector2Int(32, 32)));
            // The empty world is waited on until the web API holds its data, so the saved copy can
            // be checked after unloading.
            TestGame.RunUntil(() => TestGame.WebApi.GetWorldData("empty") != null);
            empty.World.SetBlock(new Vector2Int(0, 0), BaseMod.BlockStone);
            // NoClientsUnloadDelay is measured against Time.time. Running until one second before
            // it keeps the handler, and two more seconds unload it.
            TestGame.Run(WorldHandler.NoClientsUnloadDelay - Time.time - 1);
            Assert.Same(empty, WorldManager.Instance.GetWorldHandler("empty"));
            TestGame.Run(2);
            Assert.Null(WorldManager.Instance.GetWorldHandler("empty"));
            // Unity's overloaded == reports a destroyed object as null, so this shows the handler
            // was destroyed on unload.
            Assert.True(empty == null);
            // The block set before unloading must reach the world data stored by the web API.
            TestGame.RunUntil(() => World.DeserializeWorldFromJson(TestGame.WebApi.GetWorldData("empty")).GetBlockDefinition(new Vector2Int(0, 0)) == BaseMod.BlockStone);
        }

        [Fact]
        public void TheTestWorldIsLoadedFromItsFileOrElseGeneratedAsPlains()
        {
            TestGame.Start("gen");
            World generated = WorldManager.Instance.GetWorldHandler("test").World;
            // With no world file, the test world is generated as 200 x 100 blocks in ceil(200/32)
            // x ceil(100/32) = 7 x 4 chunks.
            Assert.Equal((new Vector2Int(200, 100), new Vector2Int(7, 4)), (generated.Size, generated.ChunkSize));
            // The column runs down from the spawn point: air, grass, three dirt, then stone; the
            // grass and the first dirt also carry dirt panels.
            var column = Enumerable.Range(0, 6).Select(depth => generated.SpawnPoint + new Vector2Int(0, -depth)).ToArray();
            Assert.Equal(new[] { BaseMod.BlockAir, BaseMod.BlockGrass, BaseMod.BlockDirt, BaseMod.BlockDirt, BaseMod.BlockDirt, BaseMod.BlockStone }, column.Select(generated.GetBlockDefinition));
            Assert.Equal(new[] { BaseMod.PanelNone, BaseMod.PanelDirt, BaseMod.PanelDirt }, column.Take(3).Select(generated.GetPanel));
            Assert.Same(BaseMod.BlockStone, generated.GetBlockDefinition(new Vector2Int(0, 0)));

            string dataPath = Application.dataPath;
            // The data path now points to an empty temporary folder, so the test.json written
            // there is loaded instead of a world being generated.
            Application.dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(Path.Combine(Application.dataPath, WorldManager.WorldsFolder));
                File.WriteAllText(Path.Combine(Application.dataPath, WorldManager.WorldsFolder, "test.json"), World.SerializeWorldToJson(new World("test", new Vector2Int(64, 32))));
                TestGame.Start("load");
                Assert.Equal(new Vector2Int(64, 32), WorldManager.Instance.GetWorldHandler("test").World.Size);
            }
            finally
            {
                Application.dataPath = dataPath;
            }
        }

        [Fact]
        public void TheBackgroundFollowsTheActiveWorldFallsBackToTheFirstHidesOnSceneChangeUntilSetAgainAndSitsBeforeTheCamera()
        {
            TestGame.Start("bea");
            BackgroundManager backgrounds = BackgroundManager.Instance;
            // With no background chosen, the first one in the list is active.
            Assert.Same(backgrounds.Backgrounds[0], backgrounds.ActiveBackgroundData);
            Engine.RunFrame(TestGame.FrameTime);
            // After one frame, the background sits 30 units further along z than the main camera.
            Assert.Equal((Camera.main.transform.position + new Vector3(0, 0, 30)).ToString(), backgrounds.ActiveBackground.transform.position.ToString());

            World.ActiveWorld.SetBackground(backgrounds.Backgrounds[1].Id);
            Assert.Same(backgrounds.Backgrounds[1], backgrounds.ActiveBackgroundData);

            // Loading another scene hides the background until SetBackground is called again.
            UnityEngine.SceneManagement.SceneManager.LoadScene(99);
            Assert.False(backgrounds.ActiveBackground.activeSelf);
            backgrounds.SetBackground(backgrounds.Backgrounds[1].Id);
            Assert.True(backgrounds.ActiveBackground.activeSelf);
        }

        /// <summary>
        /// A functional block that adds every trigger enter and stay call to the shared static
        /// Ticks and ignores exits.
        /// </summary>
        private class TickCounter : FunctionalBlock, VoxelPhysics.ITrigger
        {
            public static int Ticks;

            public TickCounter(BlockDefinition blockDefinition, Chunk chunk, Vector2Int blockPosition, BlockState state) : base(blockDefinition, chunk, blockPosition, state)
            {
            }

            public void OnTriggerEnter(VoxelPhysics.VoxelCollider collider) => Ticks++;
            public void OnTriggerStay(VoxelPhysics.VoxelCollider collider) => Ticks++;
            public void OnTriggerExit(VoxelPhysics.VoxelCollider collider)
            {
            }
        }

        [Fact]
        public void ABlockOutlineIsTheTwelveEdgesOfItsUnitBox()
        {
            string log = TestGame.Log(() => Game.DebugDrawOutlineOfBlock(new Vector2Int(3, 5), Color.red, 0));
            // Each logged DrawLine becomes a direction-independent edge key, so the order in which
            // a line's ends were drawn does not matter.
            var drawn = Regex.Matches(log, @"DrawLine (\(.*?\)) -> (\(.*?\))").Select(m => Edge(m.Groups[1].Value, m.Groups[2].Value));

            // The unit box of block (3, 5) spans x 3..4, y 5..6 and z 0..1, which gives 8 corners.
            Vector3[] corners = (from x in new[] { 3, 4 } from y in new[] { 5, 6 } from z in new[] { 0, 1 } select new Vector3(x, y, z)).ToArray();
            // Corner pairs that differ in exactly one axis are edges. Each pair appears twice, as
            // (a, b) and (b, a), giving 24 before Distinct reduces them to 12.
            var edges = from a in corners from b in corners
                        where (a.x != b.x ? 1 : 0) + (a.y != b.y ? 1 : 0) + (a.z != b.z ? 1 : 0) == 1
                        select Edge(a.ToString(), b.ToString());
            // The drawn edges are not made distinct, so a line drawn twice fails the comparison.
            Assert.Equal(edges.Distinct().OrderBy(e => e), drawn.OrderBy(e => e));

            // Ordering the two endpoint strings ordinally gives the same key for both directions
            // of a line.
            static string Edge(string from, string to) => string.CompareOrdinal(from, to) < 0 ? from + to : to + from;
        }
    }
}
