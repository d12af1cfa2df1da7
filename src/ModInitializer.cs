/*
 * Abstract contract exposing a name, a sort order and an Initialize method.
 */
namespace MyBlocks
{
    public abstract class ModInitializer
    {
        public abstract string ModName { get; }
        public abstract int SortOrder { get; }

        public abstract void Initialize();
    }
}
