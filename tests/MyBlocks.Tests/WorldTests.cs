using System;
using System.IO;
using System.Linq;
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
            _ = ModLoader.Instance;
            _worldManager = GameScene.BuildWorldManager();
        }

        public void Dispose()
        {
            Server.Instance?.Stop();
            Engine.Reset();
        }

        [Fact]
        public void TheRendererKeepsAClusterPerChunk32UnitsApartAndReusesThemForAnotherWorld()
        {
            WorldHandler handler = _worldManager.CreateWorldHandler(new World("a", new Vector2Int(100, 40)));
            ChunkRendererCluster[] clusters = handler.GetComponentsInChildren<ChunkRendererCluster>();

            Assert.Equal(8, clusters.Length);
            ChunkRendererCluster cluster = clusters.Single(c => c.name == "Chunk [3, 1]");
            Assert.Equal(new Vector3(96, 32, 0).ToString(), cluster.transform.localPosition.ToString());
            Assert.Same(handler.World.Chunks[3][1], cluster.Chunk);
            Assert.False(cluster.IsRendering);

            handler.SetRendering(true);
            Assert.All(clusters, c => Assert.True(c.IsRendering));

            var other = new World("b", new Vector2Int(64, 32));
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
            Assert.Equal(1, loaded.GetBlockData(new Vector2Int(1, 2)).State.Rotation);
            Assert.IsType<CheckpointBlock>(loaded.GetBlockData(new Vector2Int(3, 4)).FunctionalBlock);
            Assert.Same(BaseMod.BlockAir, loaded.GetBlockDefinition(new Vector2Int(39, 39)));
            Assert.Same(BaseMod.PanelDirt, loaded.GetPanel(new Vector2Int(1, 2)));
            Assert.Same(BaseMod.PanelNone, loaded.GetPanel(new Vector2Int(2, 2)));
            Assert.Equal(("ann", "night", new Vector2Int(5, 6)), (loaded.Owner, loaded.BackgroundId, loaded.SpawnPoint));
            Assert.Equal("system_player_join", loaded.WorldLog.LogMessages.Single().Message.Key);
        }

        [Fact]
        public void ABlockOutlineIsTheTwelveEdgesOfItsUnitBox()
        {
            var console = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(console);
            try
            {
                Game.DebugDrawOutlineOfBlock(new Vector2Int(3, 5), Color.red, 0);
            }
            finally
            {
                Console.SetOut(previous);
            }

            string[] lines = console.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var edges = lines.Select(l => l.Split(' ')).Select(w => string.Join(" ", new[] { w[1] + w[2] + w[3], w[5] + w[6] + w[7] }.OrderBy(p => p))).ToHashSet();
            Assert.Equal(12, edges.Count);
            foreach (string edge in edges)
            {
                float[][] ends = edge.Split(' ').Select(p => p.Trim('(', ')').Split(',').Select(float.Parse).ToArray()).ToArray();
                Assert.Equal(1, Enumerable.Range(0, 3).Count(i => ends[0][i] != ends[1][i]));
                Assert.All(ends, e => Assert.True(e[0] is 3 or 4 && e[1] is 5 or 6 && e[2] is 0 or 1));
            }
        }
    }
}
