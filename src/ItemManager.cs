/*
 * Registry of items under the "Item Manager" id, with no added behavior.
 */
using PhoenixLib.Utils;

namespace MyBlocks
{
    public class ItemManager : IdentifiableManager<ItemManager, Item>
    {
        public override string ManagerId => "Item Manager";
        public override string ItemDescriptor => "Item";
    }
}
