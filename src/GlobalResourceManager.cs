/*
 * Loads every GlobalResourceData asset under "Global Resources" into a dictionary keyed by
 * lower-cased ResourceKey and returns entries by key, or null.
 */
using PhoenixLib.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace MyBlocks
{
    public class GlobalResourceManager : Singleton<GlobalResourceManager>
    {
        public Dictionary<string, GlobalResourceData> ResourceDictionary { get; private set; } = new Dictionary<string, GlobalResourceData>();
        
        private GlobalResourceData[] _resources;
        
        #region Public Methods

        protected override void Initialize()
        {
            base.Initialize();

            // Load in resources.
            ReloadResources();
        }

        private void ReloadResources()
        {
            ResourceDictionary.Clear();

            _resources = Resources.LoadAll<GlobalResourceData>("Global Resources");

            foreach (GlobalResourceData resource in _resources) {
                // Keys that differ only in case collide here, and the last loaded asset wins.
                ResourceDictionary[resource.ResourceKey.ToLower()] = resource;
            }
        }

        public GlobalResourceData GetResourceData(string resourceKey)
        {
            // The lookup key is not lower-cased, so it must already be lower case to match: for a
            // resource keyed "Stone", only "stone" finds it.
            if (!ResourceDictionary.TryGetValue(resourceKey, out var resourceData))
                return null;

            return resourceData;
        }

        #endregion
    }
}
