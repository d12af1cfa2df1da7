/*
 * Loads every BlockPrefabData asset under the "Block Prefabs" resources folder into a dictionary
 * keyed by Id, initializing each asset as it is added. Lookups by id return null for unknown ids.
 */
using PhoenixLib.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace MyBlocks
{
    public class BlockPrefabManager : Singleton<BlockPrefabManager>
    {
        /// <summary>
        /// Lookup table for all possible block shapes.
        /// </summary>
        public Dictionary<string, BlockPrefabData> BlockPrefabDictionary { get; private set; } = new Dictionary<string, BlockPrefabData>();

        private BlockPrefabData[] _blockPrefabs;

        #region Public Methods

        protected override void Initialize()
        {
            base.Initialize();

            // Load in block prefabs.
            ReloadPrefabs();
        }

        public void ReloadPrefabs()
        {
            // Clearing first lets ReloadPrefabs run again without keeping entries from an earlier
            // load.
            BlockPrefabDictionary.Clear();

            _blockPrefabs = Resources.LoadAll<BlockPrefabData>("Block Prefabs");
            Debug.Log($"Found {_blockPrefabs?.Length ?? 0} block prefabs.");

            if (_blockPrefabs != null) {
                for (int i = 0; i < _blockPrefabs.Length; i++) {
                    // On a duplicate Id the first loaded asset stays in the dictionary; each later
                    // one is logged and skipped, and its Initialize is never called.
                    if (BlockPrefabDictionary.ContainsKey(_blockPrefabs[i].Id)) {
                        Debug.LogWarning($"Duplicate BlockPrefab ID '{_blockPrefabs[i].Id}'!");
                        continue;
                    }

                    BlockPrefabDictionary[_blockPrefabs[i].Id] = _blockPrefabs[i];
                    _blockPrefabs[i].Initialize();
                }
            }
        }

        public BlockPrefabData GetBlockPrefab(string blockPrefabId)
        {
            // An unknown id returns null rather than throwing.
            if (!BlockPrefabDictionary.ContainsKey(blockPrefabId))
                return null;

            return BlockPrefabDictionary[blockPrefabId];
        }

        #endregion
    }
}
