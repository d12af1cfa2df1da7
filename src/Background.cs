using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// A world background: its id and the prefab shown behind the world.
    /// </summary>
    public class Background : ScriptableObject
    {
        [SerializeField] private string _id;
        [SerializeField] private GameObject _backgroundPrefab;

        public string Id => _id;
        public GameObject BackgroundPrefab => _backgroundPrefab;
    }
}
