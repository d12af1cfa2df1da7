/*
 * Registers the base game's content in Initialize with each manager's Instance: six blocks and two
 * panels with their hardness, two game modes, and one biome made of grass, dirt and stone with the
 * dirt panel. The static properties keep each registered object for other code and stay null until
 * Initialize runs.
 */
using MyBlocks.Blocks;
using MyBlocks.WorldGeneration;

namespace MyBlocks
{
    /// <summary>
    /// The base game's content: air and no panel, the plains blocks and panel, the spikes and
    /// checkpoint blocks, the default and spectator game modes and the plains biome.
    /// </summary>
    public class BaseMod : ModInitializer
    {
        public override string ModName => "Base";
        public override int SortOrder => 0;

        public static BlockDefinition BlockAir { get; private set; }
        public static BlockDefinition BlockGrass { get; private set; }
        public static BlockDefinition BlockDirt { get; private set; }
        public static BlockDefinition BlockStone { get; private set; }
        public static BlockDefinition BlockSpikes { get; private set; }
        public static BlockDefinition BlockCheckpoint { get; private set; }
        public static Panel PanelNone { get; private set; }
        public static Panel PanelDirt { get; private set; }
        public static GameMode GameModeDefault { get; private set; }
        public static GameMode GameModeSpectator { get; private set; }
        public static Biome BiomePlains { get; private set; }

        public override void Initialize()
        {
            // Air gets hardness 0, which by BlockDefinition's rule cannot be broken, while stone's
            // 4 takes four punches.
            BlockAir = RegisterBlock(new BlockDefinition(new Identifier("base:air")), 0);
            BlockGrass = RegisterBlock(new BlockDefinition(new Identifier("base:grass")), 2);
            BlockDirt = RegisterBlock(new BlockDefinition(new Identifier("base:dirt")), 2);
            BlockStone = RegisterBlock(new BlockDefinition(new Identifier("base:stone")), 4);
            BlockSpikes = RegisterBlock(new SpikesBlockDefinition(new Identifier("base:spikes")), 2);
            // The checkpoint's functional type is set before it goes through RegisterBlock, so
            // each placed checkpoint is given a CheckpointBlock.
            BlockCheckpoint = new BlockDefinition(new Identifier("base:checkpoint"));
            BlockCheckpoint.SetFunctionalBlockType(typeof(CheckpointBlock));
            RegisterBlock(BlockCheckpoint, 2);

            PanelNone = RegisterPanel(new Panel(new Identifier("base:no_panel")), 0);
            PanelDirt = RegisterPanel(new Panel(new Identifier("base:dirt_panel")), 2);

            GameModeDefault = new GameMode(new Identifier("base:default"));
            GameModeSpectator = new GameModeSpectator(new Identifier("base:spectator"));
            // Game modes carry no hardness, so they register with GameModeManager directly rather
            // than through a helper.
            GameModeManager.Instance.Register(GameModeDefault);
            GameModeManager.Instance.Register(GameModeSpectator);

            BiomePlains = new Biome(new Identifier("base:plains"));
            BiomePlains.SetBlocks(BlockGrass, BlockDirt, BlockStone);
            BiomePlains.SetPanel(PanelDirt);
            BiomeManager.Instance.Register(BiomePlains);
        }

        /// <summary>
        /// Sets the hardness, registers the block and returns the same instance, so the call can be
        /// assigned inline.
        /// </summary>
        private static BlockDefinition RegisterBlock(BlockDefinition block, int hardness)
        {
            block.SetHardness(hardness);
            BlockManager.Instance.Register(block);
            return block;
        }

        private static Panel RegisterPanel(Panel panel, int hardness)
        {
            panel.SetHardness(hardness);
            PanelManager.Instance.Register(panel);
            return panel;
        }
    }
}
