namespace MyBlocks
{
    /// <summary>
    /// Something a player can hold, registered in ItemManager.
    /// </summary>
    public abstract class Item : IIdentifiable
    {
        protected Item(Identifier identifier)
        {
            Identifier = identifier;
        }

        public Identifier Identifier { get; }
        public int Index { get; private set; }

        public void SetIndex(int index)
        {
            Index = index;
        }
    }
}
