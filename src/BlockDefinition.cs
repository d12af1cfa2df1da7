using System;

namespace MyBlocks
{
    /// <summary>
    /// A block type. Blocks with a hardness of 0 cannot be broken; a functional block type makes
    /// each placed block of this type a FunctionalBlock of that type.
    /// </summary>
    public class BlockDefinition : IIdentifiable
    {
        public BlockDefinition(Identifier identifier)
        {
            Identifier = identifier;
        }

        public Identifier Identifier { get; }
        public int Index { get; private set; }
        public int Hardness { get; private set; }
        public Type FunctionalBlockType { get; private set; }

        public void SetIndex(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Sets the number of punches that break the block.
        /// </summary>
        public void SetHardness(int hardness)
        {
            Hardness = hardness;
        }

        /// <summary>
        /// Sets the FunctionalBlock subclass made for each placed block of this type.
        /// </summary>
        public void SetFunctionalBlockType(Type functionalBlockType)
        {
            FunctionalBlockType = functionalBlockType;
        }
    }
}
