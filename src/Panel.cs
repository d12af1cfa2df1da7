namespace MyBlocks
{
    /// <summary>
    /// A back panel type. Panels with a hardness of 0 cannot be broken.
    /// </summary>
    public class Panel : IIdentifiable
    {
        public Panel(Identifier identifier)
        {
            Identifier = identifier;
        }

        public Identifier Identifier { get; }
        public int Index { get; private set; }
        public int Hardness { get; private set; }

        public void SetIndex(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Sets the number of punches that break the panel.
        /// </summary>
        public void SetHardness(int hardness)
        {
            Hardness = hardness;
        }
    }
}
