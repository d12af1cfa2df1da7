/*
 * Drives player animations from a dropdown. Each frame it locks the dropdown while the player is
 * showcasing. PlayAnimation turns the chosen index plus _offset into an animation index, then
 * parks the selection on the last option.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.PlayerAsset.Demo
{
    public class DropdownPlayerLinker : MonoBehaviour
    {
        public PlayerAnimator _player;
        TMP_Dropdown m_dropdown;
        public int _offset;

        void Start()
        {
            m_dropdown = GetComponent<TMP_Dropdown>();
        }

        void Update()
        {
            m_dropdown.interactable = !_player.IsShowcasing();
        }

        public void PlayAnimation()
        {
            // The last option acts as a placeholder, and choosing it plays nothing.
            if (m_dropdown.value == m_dropdown.options.Count - 1)
            {
                return;
            }

            _player.PlayAnimation(m_dropdown.value + _offset);
            // An index past the end is clamped by the dropdown to the last option.
            m_dropdown.value = m_dropdown.options.Count + _offset;
            m_dropdown.RefreshShownValue();
        }
    }
}
