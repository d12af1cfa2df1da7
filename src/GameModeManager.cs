/*
 * Game mode registry built on IdentifiableManager that exposes its list and dictionary under
 * game-mode names and forwards index or id lookups, which return null when nothing matches.
 */
using System.Collections.Generic;

namespace MyBlocks
{
    public class GameModeManager : IdentifiableManager<GameModeManager, GameMode>
    {
        public override string ManagerId => "GameMode Manager";
        public override string ItemDescriptor => "GameMode";
        public List<GameMode> GameModeList => ItemList;
        public Dictionary<string, GameMode> GameModeDictionary => ItemDictionary;
        
        public GameMode GetGameMode(int index)
        {
            return GetItem(index);
        }

        public GameMode GetGameMode(string id)
        {
            return GetItem(id);
        }
    }
}
