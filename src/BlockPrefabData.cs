using System;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A ScriptableObject, that represents custom player (like spawn point for example) model and its functionality
    /// </summary>
    [CreateAssetMenu(menuName = "MyBlocks/Block Prefab", fileName = "New Block Prefab")]
    public class BlockPrefabData : ScriptableObject
    {
        #region Fields

        /// <summary>
        /// Identifier of the player model. If is empty -> it was not loaded yet or it is simply empty
        /// Based on the ID, in GameMode, the player model is set/changed
        /// </summary>
        [SerializeField] private string _id = "";

        /// <summary>
        /// Player prefab. Will be instantiated and positioned when switching a GameMode
        /// </summary>
        [SerializeField] private GameObject _prefab;

        /// <summary>
        /// A flag that indicates whether the ID was already initialized. If already true -> does not run 'Initialize' method again, for optimizations sake
        /// </summary>
        [NonSerialized] private bool _isInitialized;
        #endregion

        #region Properties

        /// <summary>
        /// Returns the item's identifier as a string
        /// </summary>
        public string Id => _id;

        /// <summary>
        /// Model prefab. That is instantiated and viewable by all players instead of the current player in the selected GameMode
        /// </summary>
        public GameObject Prefab => _prefab;
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the player model ID
        /// </summary>
        public void Initialize()
        {
            // The flag is NonSerialized, so it is not saved with the asset and starts false again
            // whenever the asset is reloaded. Only repeated calls within one load return early.
            if (_isInitialized)
                return;

            _isInitialized = true;
        }

        /// <summary>
        /// Instantiates a copy of player prefab with provided position and rotation
        /// </summary>
        public GameObject SpawnPrefabInstance(Vector3 position, Quaternion rotation)
        {
            // The caller owns the returned instance, and destroying it leaves the prefab asset
            // untouched. A null _prefab makes Unity's Instantiate throw.
            return Instantiate(_prefab, position, rotation);
        }

        /// <summary>
        /// Instantiates a copy of player prefab with provided parent transform
        /// </summary> 
        public GameObject SpawnPrefabInstance(Transform parent)
        {
            // The copy is placed relative to parent, keeping the prefab's local position and
            // rotation.
            return Instantiate(_prefab, parent);
        }
        #endregion
    }

}
