/*
 * Keeps the biomes that WorldGenerator fetches through Instance.GetItem by identifier string.
 */
namespace MyBlocks.WorldGeneration
{
    public class BiomeManager : IdentifiableManager<BiomeManager, Biome>
    {
        public override string ManagerId => "Biome Manager";
        public override string ItemDescriptor => "Biome";
    }
}
