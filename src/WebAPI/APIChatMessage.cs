using System;

namespace MyBlocks.WebAPI
{
    public class APIChatMessage
    {
        public string Sender { get; }
        public string Recipient { get; }
        public string Message { get; }
        public DateTime Timestamp { get; }
    }
}
