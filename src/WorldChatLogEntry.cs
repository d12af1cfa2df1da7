/*
 * Holds one world chat log line, a localized message and the time it was logged, for serialization
 * through a data contract.
 */
using System;
using System.Runtime.Serialization;
using PhoenixLib.Localization;

namespace MyBlocks
{
    [DataContract]
    public class WorldChatLogEntry
    {
        /// <summary>
        /// The contract names Time and Message set the keys in the serialized data, apart from the
        /// field names.
        /// </summary>
        [DataMember(Name = "Time")]
        private DateTime _timestamp;
        [DataMember(Name = "Message")]
        private LocalizedString _message;

        public DateTime Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }
        public LocalizedString Message
        {
            get => _message;
            set => _message = value;
        }

        public WorldChatLogEntry(LocalizedString message, DateTime timestamp)
        {
            _message = message;
            _timestamp = timestamp;
        }
    }
}
