using System;
using System.Linq;
using MyBlocks.Networking;

namespace MyBlocks
{
    /// <summary>
    /// Says which game modes may receive a player's spawn data: only the listed ones when
    /// onlyListed is true, all but the listed ones when it is false.
    /// </summary>
    public class GameModeRestrictor
    {
        private readonly bool _onlyListed;
        private readonly Identifier[] _gameModes;

        public GameModeRestrictor(bool onlyListed, Identifier[] gameModes)
        {
            _onlyListed = onlyListed;
            _gameModes = gameModes;
        }

        /// <summary>
        /// True for a player whose game mode is allowed.
        /// </summary>
        public Func<ServerClient, bool> PlayerCondition => serverClient => IsAllowed(serverClient.SharedPlayer.GameMode);

        public bool IsAllowed(GameMode gameMode)
        {
            return _gameModes.Contains(gameMode.Identifier) == _onlyListed;
        }
    }
}
