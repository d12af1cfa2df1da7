using System;

namespace MyBlocks.Chat
{
    /// <summary>
    /// One chat line as the client receives it. A custom message is a local line with its own
    /// format and no sender.
    /// </summary>
    public class ChatMessage
    {
        public ChatMessage(Channel channel, bool isCustomMessage, DateTime timestamp, string fromPlayerId, string fromWorldId, string message)
        {
            Channel = channel;
            IsCustomMessage = isCustomMessage;
            Timestamp = timestamp;
            FromPlayerId = fromPlayerId;
            FromWorldId = fromWorldId;
            Message = message;
        }

        public Channel Channel { get; }
        public bool IsCustomMessage { get; }
        public DateTime Timestamp { get; }
        public string FromPlayerId { get; }
        public string FromWorldId { get; }
        public string Message { get; }
    }
}
