using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.PlayerAsset.Demo
{
    public class ToggleArmor : MonoBehaviour
    {
        Toggle _t;
        public PlayerAnimator _player;

        void Start()
        {
            _t = GetComponent<Toggle>();
        }

        public void Update()
        {
            // Armor visibility follows the toggle every frame.
            _player.EnableArmor(_t.isOn);
        }
    }
}
