namespace MyBlocks
{
    /// <summary>
    /// A way of playing that a player is in. By default everyone sees the player and its joins
    /// and leaves are logged.
    /// </summary>
    public class GameMode : IIdentifiable
    {
        public GameMode(Identifier identifier)
        {
            Identifier = identifier;
        }

        public Identifier Identifier { get; }
        public int Index { get; private set; }
        public bool ShowJoinAndLeaveMessages { get; private set; } = true;
        public GameModeRestrictor SpawnDataRestrictor { get; private set; } = new GameModeRestrictor(false, new Identifier[0]);

        public void SetIndex(int index)
        {
            Index = index;
        }

        protected void SetSpawnDataRestrictor(GameModeRestrictor restrictor)
        {
            SpawnDataRestrictor = restrictor;
        }

        protected void SetShowJoinAndLeaveMessages(bool show)
        {
            ShowJoinAndLeaveMessages = show;
        }

        /// <summary>
        /// When the player switches to this game mode.
        /// </summary>
        public virtual void OnGameModeEnabled(SharedPlayer forPlayer)
        {
        }

        /// <summary>
        /// When the player switches to another game mode (or disconnects).
        /// </summary>
        public virtual void OnGameModeDisabled(SharedPlayer forPlayer)
        {
        }
    }
}
