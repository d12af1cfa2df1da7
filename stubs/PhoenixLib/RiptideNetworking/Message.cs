// Stand-in for the maker's networking library (PhoenixLib.RiptideNetworking), written from its
// callers: a message is a typed write and read buffer that starts with its id.
using System;
using System.IO;

namespace PhoenixLib.RiptideNetworking
{
    public enum MessageSendMode
    {
        Reliable
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MessageHandlerAttribute : Attribute
    {
        public MessageHandlerAttribute(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }

    public class Message
    {
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        private Message(byte[] bytes)
        {
            _stream = bytes == null ? new MemoryStream() : new MemoryStream(bytes, false);
            _writer = bytes == null ? new BinaryWriter(_stream) : null;
            _reader = new BinaryReader(_stream);
        }

        /// <summary>
        /// The message id, written first.
        /// </summary>
        public ushort Id { get; private set; }

        public static Message Create(MessageSendMode sendMode, Enum id)
        {
            var message = new Message(null) { Id = Convert.ToUInt16(id) };
            message.Add(message.Id);
            return message;
        }

        /// <summary>
        /// A received copy of the bytes, read from just after the id.
        /// </summary>
        internal static Message FromBytes(byte[] bytes)
        {
            var message = new Message(bytes);
            message.Id = message.GetUShort();
            return message;
        }

        internal byte[] ToBytes() => _stream.ToArray();

        public Message Add(string value) => AddString(value);

        public Message AddString(string value)
        {
            _writer.Write(value ?? "");
            return this;
        }

        public Message Add(string[] array)
        {
            Add(array.Length);
            foreach (string value in array)
                AddString(value);
            return this;
        }

        public Message Add(int value)
        {
            _writer.Write(value);
            return this;
        }

        public Message Add(ushort value)
        {
            _writer.Write(value);
            return this;
        }

        public Message Add(long value)
        {
            _writer.Write(value);
            return this;
        }

        public Message Add(float value)
        {
            _writer.Write(value);
            return this;
        }

        public string GetString() => _reader.ReadString();

        public string[] GetStrings()
        {
            var array = new string[GetInt()];
            for (int i = 0; i < array.Length; i++)
                array[i] = GetString();
            return array;
        }

        public int GetInt() => _reader.ReadInt32();
        public ushort GetUShort() => _reader.ReadUInt16();
        public long GetLong() => _reader.ReadInt64();
        public float GetFloat() => _reader.ReadSingle();

        /// <summary>
        /// Hands the message back after sending; sends copy the bytes, so nothing is pooled.
        /// </summary>
        public void Release()
        {
        }
    }
}
