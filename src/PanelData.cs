namespace MyBlocks
{
    /// <summary>
    /// The back panel at one block position.
    /// </summary>
    public class PanelData
    {
        public PanelData(Panel panel)
        {
            Panel = panel;
        }

        public Panel Panel { get; }
    }
}
