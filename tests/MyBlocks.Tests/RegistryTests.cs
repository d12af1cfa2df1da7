/*
 * Checks the registries that ModLoader fills for BaseMod: block, panel and item order, the
 * indices, and lookups by index and by id. The constructor reloads mods so each test sees one
 * fresh registration.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MyBlocks.Tests
{
    public class RegistryTests
    {
        public RegistryTests()
        {
            ModLoader.Instance.ReloadMods();
        }

        [Fact]
        public void Register_IndexesInOrderAndAddsAnItemPerBlockAndPanel()
        {
            List<BlockDefinition> blocks = BlockManager.Instance.BlockList;
            List<Panel> panels = PanelManager.Instance.PanelList;
            List<Item> items = ItemManager.Instance.ItemList;

            Assert.Equal(new[] { "base:air", "base:grass", "base:dirt", "base:stone", "base:spikes", "base:checkpoint" },
                blocks.Select(block => block.Identifier.ToString()));
            Assert.Equal(new[] { "base:no_panel", "base:dirt_panel" }, panels.Select(panel => panel.Identifier.ToString()));
            // Items list every block's BlockItem first and then every panel's PanelItem, in
            // registry order. Each item is mapped back to its block or panel for the comparison.
            Assert.Equal(blocks.Cast<object>().Concat(panels),
                items.Select(item => item is BlockItem blockItem ? (object)blockItem.Block : ((PanelItem)item).Panel));
            // In each of the three lists, Index equals the position, running 0 to n - 1.
            foreach (IIdentifiable[] list in new[] { blocks.ToArray<IIdentifiable>(), panels.ToArray<IIdentifiable>(), items.ToArray<IIdentifiable>() })
                Assert.Equal(Enumerable.Range(0, list.Length), list.Select(identifiable => identifiable.Index));
        }

        [Fact]
        public void GetItem_FindsByIndexAndId_AndWarnsOfAnUnknownId()
        {
            BlockManager blocks = BlockManager.Instance;

            Assert.Same(BaseMod.BlockStone, blocks.GetBlock(3));
            Assert.Same(BaseMod.BlockStone, blocks.GetBlock("base:stone"));
            // -1 and 6 are both out of range. 6 equals the count of 6 blocks, so the last valid
            // index is 5.
            Assert.Null(blocks.GetBlock(-1));
            Assert.Null(blocks.GetBlock(6));
            // An unknown id returns null and logs a warning to the console.
            string log = TestGame.Log(() => Assert.Null(blocks.GetBlock("base:lava")));
            Assert.Contains("Warning: Could not find Block with id 'base:lava'", log);
        }
    }
}
