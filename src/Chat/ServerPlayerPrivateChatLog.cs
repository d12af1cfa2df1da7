/*
 * Keeps a capped in-memory log of one player's private messages, filled by polling the web API.
 * Sending a message goes through the API and, when that succeeds, starts a poll for both received
 * and sent messages. Each poll asks only for messages newer than the latest timestamp already seen
 * in its direction. New entries pass through Add, which trims the queue to MaxLogEntries and then
 * raises ChatMessageAdded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using MyBlocks.Networking;
using MyBlocks.Utils;
using MyBlocks.WebAPI;
using PhoenixLib.Utils;
using UnityEngine;

namespace MyBlocks.Chat
{
    public class ServerPlayerPrivateChatLog
    {
        public const int MaxLogEntries = 100;

        private Task _taskCheckNewReceivedMessages;
        private Task _taskCheckNewSentMessages;

        public string PlayerId { get; private set; }

        public Action<APIChatMessage> ChatMessageAdded = (a) => { };

        public Queue<APIChatMessage> ChatMessages { get; private set; } = new Queue<APIChatMessage>();

        /// <summary>
        /// Both high marks start at the Unix epoch, so the first poll in each direction is bounded
        /// by no earlier message.
        /// </summary>
        public DateTime MostRecentReceivedMessageTime { get; private set; } = DateTime.UnixEpoch;
        public DateTime MostRecentSentMessageTime { get; private set; } = DateTime.UnixEpoch;

        private object _lockReceived = new object();
        private object _lockSent = new object();

        public ServerPlayerPrivateChatLog(string playerId)
        {
            PlayerId = playerId;
        }

        public void ServerHandleClientMessageSent(string playerId, string receiverId, string message)
        {
            // The sent message is not logged here. It enters the log only if the follow-up
            // sent-messages poll returns it, and on failure only a warning is written.
            WebAPIManager.Instance.ServerSendPrivateMessage(playerId, receiverId, message, OnWebAPIComplete, OnWebAPIFailed);

            void OnWebAPIComplete()
            {
                CheckForNewReceivedMessages();
                CheckForNewSentMessages();
            }

            void OnWebAPIFailed(HttpStatusCode statusCode, string error)
            {
                Debug.LogWarning($"{statusCode}: {error}");
            }

        }
        public void Add(APIChatMessage logEntry)
        {
            ChatMessages.Enqueue(logEntry);
            CheckLogLength();

            ChatMessageAdded.Invoke(logEntry);
        }

        public void CheckForNewReceivedMessages()
        {
            // At most one received-messages poll is in flight. A call made while the previous task
            // is unfinished returns without polling, and the request is not queued.
            if (_taskCheckNewReceivedMessages != null)
            {
                if (!_taskCheckNewReceivedMessages.IsCompleted)
                    return;
            }

            _taskCheckNewReceivedMessages = WebAPIManager.Instance.ServerGetReceivedMessages(
                PlayerId,
                MostRecentReceivedMessageTime.ToMilliseconds(),
                OnReceivedNewMessages,
                OnCheckMessagesFailed);

            void OnReceivedNewMessages(List<APIChatMessage> newMessages)
            {
                if (newMessages != null && newMessages.Count > 0)
                {
                    lock (_lockReceived)
                    {
                        // Walks from the last element to the first, then takes element 0's
                        // timestamp as the new high mark, so the list is treated as newest first
                        // and entries are added oldest first. Example: [t3, t2, t1] adds t1, t2,
                        // t3 and moves the mark to t3.
                        for (int i = newMessages.Count - 1; i >= 0; i--)
                        {
                            // Self-addressed messages are skipped in the received direction; the
                            // sent-messages poll adds entries without this check.
                            if (newMessages[i].Sender == newMessages[i].Recipient)
                                continue;

                            Add(newMessages[i]);
                        }

                        // The mark only moves forward. It advances even when element 0 was a
                        // skipped self-message.
                        if (newMessages[0].Timestamp > MostRecentReceivedMessageTime)
                            MostRecentReceivedMessageTime = newMessages[0].Timestamp;
                    }
                }
            }

            void OnCheckMessagesFailed(HttpStatusCode statusCode, string error)
            {
                Debug.LogWarning($"{statusCode}: {error}");
            }
        }
        public void CheckForNewSentMessages()
        {
            if (_taskCheckNewSentMessages != null)
            {
                if (!_taskCheckNewSentMessages.IsCompleted)
                    return;
            }

            // Same single-flight rule as the received poll, with its own task field and its own
            // timestamp.
            _taskCheckNewSentMessages = WebAPIManager.Instance.ServerGetSentMessages(
                PlayerId,
                MostRecentSentMessageTime.ToMilliseconds(),
                OnReceivedNewMessages,
                OnCheckMessagesFailed);

            void OnReceivedNewMessages(List<APIChatMessage> newMessages)
            {
                if (newMessages != null && newMessages.Count > 0)
                {
                    lock (_lockSent)
                    {
                        for (int i = newMessages.Count - 1; i >= 0; i--)
                        {
                            Add(newMessages[i]);
                        }

                        if (newMessages[0].Timestamp > MostRecentSentMessageTime)
                            MostRecentSentMessageTime = newMessages[0].Timestamp;
                    }
                }
            }

            void OnCheckMessagesFailed(HttpStatusCode statusCode, string error)
            {
                Debug.LogWarning($"{statusCode}: {error}");
            }
        }

        private void CheckLogLength()
        {
            // The oldest entries go first. With 100 entries, adding a 101st dequeues exactly one.
            while (ChatMessages.Count > MaxLogEntries)
            {
                ChatMessages.Dequeue();
            }
        }
    }
}
