using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// Resource data, that is loaded and used globally across all worlds
    /// </summary>
    [CreateAssetMenu(menuName = "MyBlocks/Global Resource", fileName= "New Global Resource")]
    public class GlobalResourceData : ScriptableObject
    {
        #region Fields

        /// <summary>
        /// Resource type of a resource-data object
        /// </summary>
        [SerializeField] private ResourceType _resourceType;

        /// <summary>
        /// Resource key, that is used to access the resource in the resources-list of a world
        /// </summary>
        [SerializeField] private string _resourceKey = "";

        /// <summary>
        /// Resource sprite, that is used to display the resource in the hud or in the resource-label (RGBA format with readable and compressed)
        /// </summary>
        [SerializeField] private Sprite _sprite;
        #endregion


        #region Properties

        /// <summary>
        /// Resource type
        /// </summary>
        public ResourceType ResourceType => _resourceType;

        /// <summary>
        /// Reference to the resource's key, that is used to access the global/world resources
        /// </summary>
        public string ResourceKey => _resourceKey;

        /// <summary>
        /// Reference to the sprite, that is used to display the resource's icon in the hud or in the ResourceLabel
        /// </summary> 
        public Sprite Sprite => _sprite;

        /// <summary>
        /// Null when _sprite has no reference. Callers must handle a null name, while ResourceKey
        /// defaults to an empty string instead of null.
        /// </summary>
        public string SpriteName => _sprite?.name;
        #endregion
    }
}
