/*
 * Shows up to MaxChatMessages formatted messages as children of a content transform. Once the cap
 * is reached, the oldest row is recycled instead of creating a new one. Each added message
 * alternates the row background between dark and light.
 */
using System.Collections;
using System.Collections.Generic;
using MyBlocks.WebAPI;
using PhoenixLib.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.Chat.UI
{
    public class ChatLog : MonoBehaviour
    {
        public const int MaxChatMessages = 50;

        [SerializeField] private ChatMessageUI _chatMessagePrefab;
        [SerializeField] private Transform _content;

        // transparent chat bubbles that use alternating images to give slight background shading to make readability a bit clearer
        private bool _lastMessageColorDark = false;

        private Queue<ChatMessageUI> _chatMessages = new Queue<ChatMessageUI>();

        /// <summary>
        /// Destroys every row but leaves the light/dark alternation where it was.
        /// </summary>
        public void Clear()
        {
            foreach (var message in _chatMessages)
            {
                Destroy(message.gameObject);
            }
            _chatMessages.Clear();
        }

        public void AddMessage(string message)
        {
            var chatMessage = GetChatMessage();
            bool isDark = !_lastMessageColorDark;
            _lastMessageColorDark = isDark;
            chatMessage.SetBackgroundColor(isDark);
            chatMessage.SetMessage(message); // this has to be after SetBackgroundColor to Rebuild appropriately
            // Forces an immediate layout rebuild so the row is sized for its new text at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(chatMessage.transform as RectTransform);
        }

        private ChatMessageUI GetChatMessage()
        {
            ChatMessageUI chatMessage;

            // At the cap, the oldest row leaves the front of the queue and is re-parented to
            // _content, which puts it last among siblings as the newest. For example, the 51st
            // message reuses the first row.
            if (_chatMessages.Count >= MaxChatMessages)
            {
                chatMessage = _chatMessages.Dequeue();
                chatMessage.transform.SetParent(null);
                chatMessage.transform.SetParent(_content);
                _chatMessages.Enqueue(chatMessage);
                return chatMessage;
            }

            chatMessage = Instantiate(_chatMessagePrefab, _content);
            _chatMessages.Enqueue(chatMessage);
            return chatMessage;
        }
    }
}
