/*
 * Ties each child Toggle, in hierarchy order, to the player cosmetic with the same index. Start
 * hides them all, and Update pushes each toggle's state every frame. Toggle 3 drives the armour
 * through ToggleCosmetics.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.PlayerAsset.Demo
{
    public class ToggleController : MonoBehaviour
    {
        public PlayerAnimator _player;
        Toggle[] _toggles;

        void Start()
        {
            _toggles = GetComponentsInChildren<Toggle>();

            for (int i = 0; i < _toggles.Length; i++)
            {
                _player.ToggleCosmetics(i, false);
            }
        }

        void Update()
        {
            for (int i = 0; i < _toggles.Length; i++)
            {
                // Cosmetic 4 stays off while a showcase emote plays, in line with PlayAnimation,
                // which hides it until RestoreCosmetics.
                if (_player.IsShowcasing() && i == 4)
                {
                    _player.ToggleCosmetics(i, false);
                    continue;
                }

                _player.ToggleCosmetics(i, _toggles[i].isOn);
            }
        }
    }
}
