/*
 * Checks ModLoader.ReloadMods through the registries it fills. Calling it twice must not register
 * BaseMod twice. It must also call OnAllItemsLoaded on a manager only after every mod has
 * registered.
 */
using MyBlocks.WorldGeneration;
using Xunit;

namespace MyBlocks.Tests
{
    public class ModLoaderTests
    {
        [Fact]
        public void ReloadMods_RegistersBaseModOnce()
        {
            ModLoader.Instance.ReloadMods();
            ModLoader.Instance.ReloadMods();

            // The counts stay at one registration's worth: 6 blocks, 2 panels and 8 items, one
            // item for each block and panel.
            Assert.Equal(6, BlockManager.Instance.BlockList.Count);
            Assert.Equal(2, PanelManager.Instance.PanelList.Count);
            Assert.Equal(8, ItemManager.Instance.ItemList.Count);
            Assert.Equal(new[] { BaseMod.GameModeDefault, BaseMod.GameModeSpectator }, GameModeManager.Instance.GameModeList);
            Assert.Equal(new[] { BaseMod.BiomePlains }, BiomeManager.Instance.ItemList);
        }

        [Fact]
        public void ReloadMods_CallsOnAllItemsLoadedAfterEveryMod()
        {
            // Reading Instance creates the probe before the reload, so the reload includes it.
            ProbeManager probe = ProbeManager.Instance;

            ModLoader.Instance.ReloadMods();

            // One biome when the callback runs means BaseMod's last registration, the plains
            // biome, was already done.
            Assert.Equal(1, probe.BiomesWhenLoaded);
        }

        /// <summary>
        /// Notes how many biomes (BaseMod's last registration) exist when all items are loaded.
        /// </summary>
        private class ProbeManager : IdentifiableManager<ProbeManager, Item>
        {
            public override string ManagerId => "Probe Manager";
            public override string ItemDescriptor => "Probe";
            /// <summary>
            /// -1 shows that OnAllItemsLoaded never ran.
            /// </summary>
            public int BiomesWhenLoaded { get; private set; } = -1;

            public override void OnAllItemsLoaded() => BiomesWhenLoaded = BiomeManager.Instance.ItemList.Count;
        }
    }
}
