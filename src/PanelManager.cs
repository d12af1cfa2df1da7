/*
 * Panel registry built on IdentifiableManager whose Register also wraps each panel in a PanelItem
 * and registers that item with ItemManager.
 */
using PhoenixLib.Utils;
using System.Collections.Generic;

namespace MyBlocks
{
    public class PanelManager : IdentifiableManager<PanelManager, Panel>
    {
        public override string ManagerId => "Panel Manager";
        public override string ItemDescriptor => "Panel";

        public List<Panel> PanelList => ItemList;
        public Dictionary<string, Panel> PanelDictionary => ItemDictionary;

        public Panel GetPanel(int index)
        {
            return GetItem(index);
        }

        public Panel GetPanel(string id)
        {
            return GetItem(id);
        }

        public override IIdentifiable Register(Panel panel)
        {
            IIdentifiable result = base.Register(panel);

            // The PanelItem gets its own index from ItemManager's list count, unrelated to the
            // panel's index here, and the panel result is what this method returns.
            ItemManager.Instance.Register(new PanelItem(panel));

            return result;
        }
    }
}
