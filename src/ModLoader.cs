/*
 * Finds every concrete ModInitializer subclass in this assembly, creates one of each, and runs
 * their Initialize in ascending SortOrder. The run is bracketed by clearing every manager in
 * IdentifiableManagerManager beforehand and calling OnAllItemsLoaded on each afterward. Initialize
 * performs this reload before touching the emote and resource singletons.
 */
using PhoenixLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MyBlocks
{
    public class ModLoader : Singleton<ModLoader>
    {
        List<ModInitializer> _modInitializers = new List<ModInitializer>();

        protected override void Initialize()
        {
            base.Initialize();
            ReloadMods();

            // Reads Instance and discards the result, so whatever those getters do happens only
            // after the mods have loaded.
            _ = EmoteManager.Instance;
            _ = GlobalResourceManager.Instance;
        }


        public void ReloadMods()
        {
            foreach (var manager in IdentifiableManagerManager.ManagerDictionary.Values)
            {
                manager.Clear();
            }

            // Prevents duplicate initializers from piling up when ReloadMods is called again.
            _modInitializers.Clear();

            var thisAssembly = typeof(ModLoader).Assembly;
            var modInitializerTypes = from type in thisAssembly.GetTypes()
                                      where !type.IsAbstract
                                      where type.IsSubclassOf(typeof(ModInitializer))
                                      select type;


            foreach (var type in modInitializerTypes)
            {
                // Activator.CreateInstance needs a public parameterless constructor, and a
                // subclass without one throws here.
                var modInitializer = (ModInitializer)Activator.CreateInstance(type);
                _modInitializers.Add(modInitializer);
            }

            // sort by sortOrder
            _modInitializers.Sort((mod1, mod2) => mod1.SortOrder.CompareTo(mod2.SortOrder));

            // After the sort, lower SortOrder runs first, so 0 runs before 5. List.Sort is
            // unstable, so initializers with equal SortOrder have no fixed order.
            for (int i = 0; i < _modInitializers.Count; ++i)
            {
                _modInitializers[i].Initialize();
            }

            // Runs only once every initializer has finished, so each manager sees the complete set
            // of items.
            foreach (var manager in IdentifiableManagerManager.ManagerDictionary.Values)
            {
                manager.OnAllItemsLoaded();
            }
        }
    }
}
