// Stand-in for TextMeshPro (TMPro): text, input field and dropdown state and events; nothing is
// drawn. TextChanged lets the host print the screen's texts as they change.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        [SerializeField] private string _text;

        /// <summary>
        /// Stand-in only: raised whenever a text changes.
        /// </summary>
        public static event Action<TextMeshProUGUI> TextChanged = _ => { };

        public string text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                TextChanged(this);
            }
        }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string _text = "";

        public UnityEvent<string> onSubmit { get; } = new UnityEvent<string>();
        public UnityEvent<string> onDeselect { get; } = new UnityEvent<string>();

        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public void SetTextWithoutNotify(string input) => text = input;
        /// <summary>
        /// Empty here, so it gives no focus, whereas TextMeshPro's Select makes the field the
        /// selected UI element.
        /// </summary>
        public void Select()
        {
        }
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        [SerializeField] private int _value;

        public class OptionData
        {
            public string text { get; set; }
        }

        public List<OptionData> options { get; } = new List<OptionData>();
        public bool interactable { get; set; } = true;
        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        /// <summary>
        /// Kept within the options; a change raises onValueChanged.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                int clamped = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (_value == clamped)
                    return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        public void RefreshShownValue()
        {
        }
    }
}
