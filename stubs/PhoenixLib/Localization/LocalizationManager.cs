// Stand-in for the maker's localization library (PhoenixLib.Localization), written from its callers.
using System.Collections.Generic;
using PhoenixLib.Utils;
using UnityEngine;

namespace PhoenixLib.Localization
{
    /// <summary>
    /// Formats by key, read from the "key = format" lines of the text assets under
    /// Resources/Localization. A format names its values as {KEY}.
    /// </summary>
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        private readonly Dictionary<string, string> _formats = new Dictionary<string, string>();

        protected override void Initialize()
        {
            base.Initialize();

            foreach (TextAsset table in Resources.LoadAll<TextAsset>("Localization"))
            {
                foreach (string line in table.text.Split('\n'))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                        _formats[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The format of the key, or the key itself when it has none.
        /// </summary>
        public string Localize(string key)
        {
            return key != null && _formats.TryGetValue(key, out string format) ? format : key;
        }

        /// <summary>
        /// The format of the key with each {KEY} replaced by its value.
        /// </summary>
        public string Localize(string key, Dictionary<string, string> keyValues)
        {
            string text = Localize(key);
            foreach (KeyValuePair<string, string> keyValue in keyValues)
                text = text.Replace("{" + keyValue.Key + "}", keyValue.Value);
            return text;
        }
    }
}
