using System.Collections.Generic;
using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    /// <summary>
    /// The demo's hats, of which one at most is shown.
    /// </summary>
    public class CosmeticController : MonoBehaviour
    {
        [SerializeField] private List<GameObject> _hats = new List<GameObject>();

        public List<GameObject> GetHatList()
        {
            return _hats;
        }

        /// <summary>
        /// Shows the hat at index and hides the others.
        /// </summary>
        public void EnableHat(int index)
        {
            for (int i = 0; i < _hats.Count; i++)
                _hats[i].SetActive(i == index);
        }
    }
}
