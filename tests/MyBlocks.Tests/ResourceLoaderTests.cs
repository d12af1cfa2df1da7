/*
 * Checks the resource loaders: global resources keyed by lowercase id, block prefabs loaded from
 * JSON in the output's Resources folder, and spawning a prefab copy.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class ResourceLoaderTests
    {
        [Fact]
        public void GlobalResources_AreKeyedInLowercase()
        {
            GlobalResourceManager resources = GlobalResourceManager.Instance;

            // Keys are lowercase, while ResourceKey keeps its original case, "Coins".
            Assert.Equal(new[] { "coins", "stone" }, resources.ResourceDictionary.Keys.OrderBy(key => key));
            Assert.Equal("Coins", resources.GetResourceData("coins").ResourceKey);
            Assert.Null(resources.GetResourceData("gold"));
        }

        [Fact]
        public void ReloadPrefabs_SkipsADuplicateId()
        {
            // A second JSON file in the loaded folder declares the id "sign" again, but with a
            // different prefab.
            string duplicate = Path.Combine(AppContext.BaseDirectory, "Resources", "Block Prefabs", "Sign2.json");
            File.WriteAllText(duplicate, "{\"type\": \"BlockPrefabData\", \"_id\": \"sign\", \"_prefab\": \"Other Sign\"}");
            try
            {
                string log = TestGame.Log(BlockPrefabManager.Instance.ReloadPrefabs);

                Assert.Contains("Warning: Duplicate BlockPrefab ID 'sign'!", log);
                // The first "sign" loaded is kept, and the duplicate is only warned about.
                Assert.Equal("Sign", BlockPrefabManager.Instance.GetBlockPrefab("sign").Prefab.name);
            }
            finally
            {
                // Deleting the file and reloading restores the prefabs for later tests, even if an
                // assertion failed.
                File.Delete(duplicate);
                BlockPrefabManager.Instance.ReloadPrefabs();
            }
        }

        [Fact]
        public void SpawnPrefabInstance_PlacesACopyOfThePrefab()
        {
            BlockPrefabData sign = BlockPrefabManager.Instance.GetBlockPrefab("sign");

            GameObject instance = sign.SpawnPrefabInstance(new Vector3(1, 2, 0), Quaternion.identity);

            // A new object named with Unity's "(Clone)" suffix is placed at the given position,
            // and the prefab itself is never returned.
            Assert.NotSame(sign.Prefab, instance);
            Assert.Equal("Sign(Clone)", instance.name);
            Assert.Equal(new Vector3(1, 2, 0), instance.transform.position);
            UnityEngine.Object.Destroy(instance);
        }
    }
}
