/*
 * Each frame copies the Toggle on this object into the player's armour visibility, so any other
 * change to the armour is overwritten on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.PlayerAsset.Demo
{
    public class ToggleArmor : MonoBehaviour
    {
        Toggle _toggle;
        public PlayerAnimator _player;

        void Start()
        {
            _toggle = GetComponent<Toggle>();
        }

        public void Update()
        {
            _player.EnableArmor(_toggle.isOn);
        }
    }
}
