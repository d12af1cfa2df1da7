// Stand-in for the maker's localization library (PhoenixLib.Localization), written from its callers.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PhoenixLib.Localization
{
    /// <summary>
    /// A localization key with the values for its placeholders; ToString gives the localized text.
    /// Saved with its key and values.
    /// </summary>
    [DataContract]
    public class LocalizedString
    {
        [DataMember(Name = "Key")]
        private string _key;
        [DataMember(Name = "Values")]
        private Dictionary<string, string> _values = new Dictionary<string, string>();

        public LocalizedString(string key)
        {
            _key = key;
        }

        public string Key => _key;

        public static explicit operator LocalizedString(string key) => new LocalizedString(key);

        public void UpdateKeyValue(string key, string value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Stores the value's localized text.
        /// </summary>
        public void UpdateKeyValue(string key, LocalizedString value)
        {
            _values[key] = value?.ToString();
        }

        public override string ToString() => LocalizationManager.Instance.Localize(_key, _values);

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _values ??= new Dictionary<string, string>();
        }
    }
}
