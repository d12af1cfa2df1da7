/*
 * Runs the chat window as a per-scene singleton. On Awake it maps every child ChatChannelUI,
 * inactive ones included, by channel and shows only the active channel's log. Switching channel
 * hides the previous log, shows the new one and raises ActiveChannelChanged. The input field opens
 * on request and hides when deselected while empty or when the drag area is minimized. Submitting
 * sends the trimmed, non-empty text to the chat manager on the active channel.
 */
using System;
using System.Collections.Generic;
using MyBlocks.Networking;
using MyBlocks.UI;
using PhoenixLib.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyBlocks.Chat.UI
{
    public class ChatUI : SingletonBehaviour<ChatUI>
    {
        [SerializeField] private GameObject _inputGameObject;
        [SerializeField] private TMP_InputField _inputChat;
        [SerializeField] private DragArea _dragArea;

        // map channel to its UI, so its log can be shown or hidden when switching channel
        private Dictionary<Channel, ChatChannelUI> _channelDictionary = new Dictionary<Channel, ChatChannelUI>();

        public Channel ActiveChannel { get; private set; }
        public DragArea DragArea => _dragArea;

        public override bool KeepAliveBetweenScenes => false;

        public event Action<Channel> ActiveChannelChanged = (a) => { };

        protected override void Awake()
        {
            base.Awake();

            // A duplicate instance stops here, after base.Awake, so it registers no channels or
            // listeners.
            if (ChatUI.Instance != this)
                return;

            var channelUIs = GetComponentsInChildren<ChatChannelUI>(true);

            foreach (var chatChannelUI in channelUIs)
            {
                // If two children share a channel, the later one replaces the earlier in the map.
                _channelDictionary[chatChannelUI.Channel] = chatChannelUI;
                chatChannelUI.Log.gameObject.SetActive(chatChannelUI.Channel == this.ActiveChannel);
            }


            if (_inputChat != null)
            {
                _inputChat.onSubmit.AddListener(OnInputSubmit);
                _inputChat.onDeselect.AddListener(OnInputDeselect);
            }

            _dragArea.StateChanged += OnDragAreaStateChanged;
        }

        public void SetActiveChannelWorld()
        {
            SetActiveChannel(Channel.World);
        }

        public void SetActiveChannelGlobal()
        {
            SetActiveChannel(Channel.Global);
        }

        public void SetActiveChannelPM()
        {
            SetActiveChannel(Channel.PM);
        }

        public void SetActiveChannelSystem()
        {
            SetActiveChannel(Channel.System);
        }

        public void SetActiveChannel(Channel channel)
        {
            if (channel == this.ActiveChannel)
                return;

            // ActiveChannel starts at the enum default, so the first switch hides whichever log
            // matches that value. A channel with no child UI is skipped without error.
            if (_channelDictionary.TryGetValue(this.ActiveChannel, out var previousChannel))
                previousChannel.Log.gameObject.SetActive(false);

            if (_channelDictionary.TryGetValue(channel, out var newChannel))
                newChannel.Log.gameObject.SetActive(true);

            this.ActiveChannel = channel;
            this.ActiveChannelChanged.Invoke(this.ActiveChannel);
        }

        public void ShowInput(bool show)
        {
            // Read before the change so the text is cleared only when the input is newly opened,
            // not when it is already showing.
            bool wasActive = _inputGameObject.activeSelf;
            _inputGameObject.SetActive(show);

            if (show)
            {
                // Opening the input on a minimized chat first sets the drag progress to 90 units.
                if (this.DragArea.State == DragArea.DragAreaState.Minimized)
                    DragArea.SetDragProgressUnits(90f);

                if (!wasActive)
                    _inputChat.SetTextWithoutNotify(null);

                _inputChat.Select();
            }
        }

        public void HideInputIfEmpty()
        {
            if (_inputChat.text.Length > 0)
                return;

            ShowInput(false);
        }

        private void OnInputDeselect(string text)
        {
            HideInputIfEmpty();
        }

        private void OnInputSubmit(string text)
        {
            // Whitespace-only input is ignored and left in the field. Otherwise the field is
            // cleared without raising change events and the trimmed text is sent.
            string trimmedText = text.Trim();

            if (string.IsNullOrEmpty(trimmedText))
                return;

            _inputChat.SetTextWithoutNotify(null);

            ChatManager.Instance.ClientSendChatMessage(trimmedText, this.ActiveChannel);
        }

        private void OnDragAreaStateChanged(DragArea.DragAreaState state)
        {
            // Minimizing closes the input even when it still holds text.
            if (state == DragArea.DragAreaState.Minimized)
                ShowInput(false);
        }
    }
}
