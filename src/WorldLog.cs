/*
 * Keeps a world's chat log as a queue of timestamped entries capped at 100, serialized under the
 * name Messages. Each Add appends, drops the oldest entries past the cap and then notifies
 * LogMessageAdded, which WorldHandler relays to players on the server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PhoenixLib.Localization;
using UnityEngine;

namespace MyBlocks
{
    [DataContract]
    public class WorldLog
    {
        public const int MaxLogEntries = 100;

        [DataMember(Name = "Messages")]
        private Queue<WorldChatLogEntry> _logMessages = new Queue<WorldChatLogEntry>();

        public Queue<WorldChatLogEntry> LogMessages => _logMessages;

        public Action<WorldChatLogEntry> LogMessageAdded = (WorldChatLogEntry _) => { };

        public void Add(LocalizedString logMessage)
        {
            // Timestamps are taken in UTC.
            DateTime timestamp = DateTime.UtcNow;
            WorldChatLogEntry entry = new WorldChatLogEntry(logMessage, timestamp);
            Add(entry);
        }

        public void Add(WorldChatLogEntry logEntry)
        {
            _logMessages.Enqueue(logEntry);
            CheckLogLength();

            LogMessageAdded(logEntry);
        }

        private void CheckLogLength()
        {
            // Trimming runs before LogMessageAdded, so listeners see the capped queue; adding a
            // 101st entry drops the first.
            while (_logMessages.Count > MaxLogEntries)
            {
                _logMessages.Dequeue();
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {

        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContractSerializer skips constructors and field initializers, so both fields are
            // restored here after deserialization.
            _logMessages ??= new Queue<WorldChatLogEntry>();
            LogMessageAdded ??= (WorldChatLogEntry _) => { };
        }
    }
}
