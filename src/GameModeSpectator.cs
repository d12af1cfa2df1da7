using MyBlocks.Networking;
using PhoenixLib.Utils;
using PhoenixLib.Visuals;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// GameMode selected by the user statically, when creating/joining a server
    /// </summary> 
    public class GameModeSpectator : GameMode
    {
        #region Constructors

        /// <summary>
        /// Creates the spectator GameMode, restricted to spawn data of the provided identifier and without join/leave messages
        /// </summary>
        public GameModeSpectator(Identifier identifier) : base(identifier)
        {
            // Spawn data is limited to entries carrying this GameMode's own identifier.
            SetSpawnDataRestrictor(new GameModeRestrictor(true, new Identifier[] { identifier }));
            SetShowJoinAndLeaveMessages(false);
        }
        #endregion


        #region Methods

        /// <summary>
        /// When switching from another GameMode
        /// </summary> 
        public override void OnGameModeEnabled(SharedPlayer forPlayer)
        {
            base.OnGameModeEnabled(forPlayer);
            // A spectator is drawn at half opacity. Whatever this sets must be undone in
            // OnGameModeDisabled.
            forPlayer.TransparencyController.SetTransparency(0.5f);
        }

        /// <summary>
        /// When switching to another GameMode (or disconnecting)
        /// </summary> 
        public override void OnGameModeDisabled(SharedPlayer forPlayer)
        {
            base.OnGameModeDisabled(forPlayer);
            // Restores the values that were in place before SetTransparency. This runs on
            // disconnect as well as on a mode switch.
            forPlayer.TransparencyController.RestoreOriginalValues();
        }
        #endregion
    }
}
