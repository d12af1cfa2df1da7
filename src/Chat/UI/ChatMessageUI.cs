/*
 * Holds the visual parts of one chat row: it sets the message text and the player icon sprite, and
 * picks the dark or light background sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MyBlocks.Chat.UI
{
    public class ChatMessageUI : MonoBehaviour
    {
        [SerializeField] private Image _imageBackground;
        [SerializeField] private Image _imagePlayerIcon;
        [SerializeField] private TextMeshProUGUI _textMessage;
        [SerializeField] private Sprite _backgroundDark;
        [SerializeField] private Sprite _backgroundLight;

        public void SetIcon(Sprite playerIcon)
        {
            _imagePlayerIcon.sprite = playerIcon;
        }

        public void SetMessage(string message)
        {
            _textMessage.SetText(message);
        }

        public void SetBackgroundColor(bool isDark)
        {
            _imageBackground.sprite = isDark ? _backgroundDark : _backgroundLight;
        }
    }
}
