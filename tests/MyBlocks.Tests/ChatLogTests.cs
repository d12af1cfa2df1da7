/*
 * Checks the chat log of the world channel in a freshly built chat. After 51 messages, the log
 * holds ChatLog.MaxChatMessages rows, starting from "message 1", so the oldest message was
 * dropped. Row backgrounds alternate Light and Dark by position. After Clear and one frame, the
 * log is empty and shows new messages again.
 */
using System.Linq;
using Host;
using MyBlocks.Chat;
using MyBlocks.Chat.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MyBlocks.Tests
{
    public class ChatLogTests
    {
        [Fact]
        public void RowsAlternateShowTheirTextAndThe51stMessageRecyclesTheOldestRowToTheBottom()
        {
            Engine.Reset();
            ChatLog log = GameScene.BuildChat().GetComponentsInChildren<ChatChannelUI>(true).First(c => c.Channel == Channel.World).Log;
            Transform content = log.transform.GetChild(0);

            for (int i = 0; i < 51; i++)
                log.AddMessage("message " + i);

            // Row i must read "message i+1" through the last row, which holds only if the limit is
            // 50.
            Assert.Equal(ChatLog.MaxChatMessages, content.childCount);
            for (int i = 0; i < content.childCount; i++)
            {
                Transform row = content.GetChild(i);
                Assert.Equal("message " + (i + 1), row.GetComponentsInChildren<TextMeshProUGUI>().Single().text);
                Assert.Equal(i % 2 == 0 ? "Light" : "Dark", row.GetComponent<Image>().sprite.name);
            }

            log.Clear();
            Engine.RunFrame(0.1f);
            Assert.Equal(0, content.childCount);
            log.AddMessage("after");
            Assert.Equal("after", content.GetChild(0).GetComponentsInChildren<TextMeshProUGUI>().Single().text);
        }
    }
}
