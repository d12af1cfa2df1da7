namespace MyBlocks
{
    /// <summary>
    /// The item of a back panel, under the panel's identifier.
    /// </summary>
    public class PanelItem : Item
    {
        public PanelItem(Panel panel) : base(panel.Identifier)
        {
            Panel = panel;
        }

        public Panel Panel { get; }
    }
}
