namespace MyBlocks.WorldGeneration
{
    /// <summary>
    /// What the generator fills a world with: a surface block over a layer of soil over stone,
    /// with a back panel under the surface.
    /// </summary>
    public class Biome : IIdentifiable
    {
        public Biome(Identifier identifier)
        {
            Identifier = identifier;
        }

        public Identifier Identifier { get; }
        public int Index { get; private set; }
        public BlockDefinition SurfaceBlock { get; private set; }
        public BlockDefinition SoilBlock { get; private set; }
        public BlockDefinition StoneBlock { get; private set; }
        public Panel Panel { get; private set; }

        public void SetIndex(int index)
        {
            Index = index;
        }

        public void SetBlocks(BlockDefinition surfaceBlock, BlockDefinition soilBlock, BlockDefinition stoneBlock)
        {
            SurfaceBlock = surfaceBlock;
            SoilBlock = soilBlock;
            StoneBlock = stoneBlock;
        }

        public void SetPanel(Panel panel)
        {
            Panel = panel;
        }
    }
}
