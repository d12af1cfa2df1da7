using System.Collections.Generic;
using System.Linq;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Every block registered here also becomes usable as an item through ItemManager.
    /// </summary>
    public class BlockManager : IdentifiableManager<BlockManager, BlockDefinition>
    {
        #region Properties

        /// <summary>
        /// Id of the BlockManager -> it is sometimes used to show what the logs come from
        /// </summary>
        public override string ManagerId => "Block Manager";

        /// <summary>
        /// Block descriptor, that displays what sort of object this manager manages ("GameMode", "ItemType", etc.)
        /// </summary> 
        public override string ItemDescriptor => "Block";
        
        /// <summary>
        /// List, that represents all blocks that are registered/loaded into the game via this BlockManager
        /// </summary>

        public List<BlockDefinition> BlockList => ItemList;

        /// <summary>
        /// Dictionary, that represents all blocks that are registered/loaded into the game via this BlockManager
        /// </summary> 
        public Dictionary<string, BlockDefinition> BlockDictionary => ItemDictionary;
        #endregion

        #region Methods

        /// <summary>
        /// Returns the block at the provided index
        /// </summary>
        public BlockDefinition GetBlock(int index)
        {
            return GetItem(index);
        }

        /// <summary>
        /// Returns the block with the provided id
        /// </summary> 
        public BlockDefinition GetBlock(string id)
        {
            return GetItem(id);
        }
        
        public override IIdentifiable Register(BlockDefinition block)
        {
            // The block is registered first, so if that throws, no BlockItem is created. The
            // method returns the block's registration result, not the item.
            var registeredIdentifiable = base.Register(block);
            // Each call adds a new BlockItem wrapper, so a block registered twice also reaches
            // ItemManager twice.
            Singleton<ItemManager>.Instance.Register(new BlockItem(block));
            return registeredIdentifiable;
        }
        #endregion
    }
}
