using Newtonsoft.Json;
using PhoenixLib.RiptideNetworking;
using UnityEngine;

namespace MyBlocks.Networking
{
    /// <summary>
    /// Writes and reads the game's own types in messages.
    /// </summary>
    public static class MessageExtensions
    {
        public static Message Add(this Message message, Vector2Int value)
        {
            return message.Add(value.x).Add(value.y);
        }

        public static Vector2Int GetVector2Int(this Message message)
        {
            return new Vector2Int(message.GetInt(), message.GetInt());
        }

        /// <summary>
        /// No state goes as rotation 0.
        /// </summary>
        public static Message Add(this Message message, BlockState value)
        {
            return message.Add(value?.Rotation ?? 0);
        }

        /// <summary>
        /// The entry goes as its saved JSON, with its time and message.
        /// </summary>
        public static Message Add(this Message message, WorldChatLogEntry value)
        {
            return message.AddString(JsonConvert.SerializeObject(value));
        }
    }
}
