using System;

namespace MyBlocks.WebAPI
{
    /// <summary>
    /// A private message as the web service stores it, stamped by the service in UTC.
    /// </summary>
    public class APIChatMessage
    {
        /// <summary>
        /// Filled from the web service's JSON.
        /// </summary>
        public APIChatMessage(string sender, string recipient, string message, DateTime timestamp)
        {
            Sender = sender;
            Recipient = recipient;
            Message = message;
            Timestamp = timestamp;
        }

        /// <summary>
        /// The name of the player who sent the message.
        /// </summary>
        public string Sender { get; }

        /// <summary>
        /// The name of the player the message is for.
        /// </summary>
        public string Recipient { get; }

        /// <summary>
        /// The text of the message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// When the web service stored the message (UTC, whole milliseconds).
        /// </summary>
        public DateTime Timestamp { get; }
    }
}
