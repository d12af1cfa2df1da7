/*
 * While this object is enabled the player's skate layer has full weight, and disabling the object
 * sets that weight to zero.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset
{
    public class SkateboardController : MonoBehaviour
    {
        public PlayerAnimator _player;

        private void OnEnable()
        {
            _player.SetSkateLayerWeightOn(true);
        }

        private void OnDisable()
        {
            _player.SetSkateLayerWeightOn(false);
        }
    }
}
