/*
 * Runs the chat end to end through TestGame: a local host plus joined test connections. Frames are
 * run with TestGame.Run or RunUntil before lines are read back from the channel UIs. Each test
 * starts its own game. xUnit builds a new instance for every test and calls Dispose after it, so
 * the engine reset clears the static game state between tests. The tests cover world and global
 * delivery, private messages kept by the web service, the system channel's tie to the active
 * world, the input box and tabs, and emotes and unknown commands.
 */
using System;
using System.Linq;
using MyBlocks.Chat;
using MyBlocks.Chat.UI;
using MyBlocks.Networking;
using MyBlocks.PlayerAsset;
using PhoenixLib.Localization;
using PhoenixLib.RiptideNetworking;
using TMPro;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class ChatTests : IDisposable
    {
        public void Dispose() => Engine.Reset();

        private static ChatChannelUI ChannelUI(Channel channel)
        {
            // True includes inactive objects, because only the active channel's UI is shown.
            // Single fails if a channel has no UI or more than one.
            return ChatUI.Instance.GetComponentsInChildren<ChatChannelUI>(true).Single(c => c.Channel == channel);
        }

        private static string[] Lines(Channel channel)
        {
            // Hidden rows count too, so a line is found whether or not its channel is active.
            return ChannelUI(channel).Log.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Select(t => t.text).ToArray();
        }

        private static int ChatMessagesTo(Connection connection)
        {
            // TakeReceived drains the queue, so each call counts only the chat packets that
            // arrived since the previous one.
            return connection.TakeReceived().Count(m => m.Id == (ushort)ServerToClientId.ChatMessage);
        }

        [Fact]
        public void WorldChatReachesTheSendersWorldWithABubbleAndGlobalChatReachesEveryone()
        {
            TestGame.Start("joan");
            WorldManager.Instance.CreateWorldHandler(new World("other", new Vector2Int(32, 32)));
            Connection bob = TestGame.Join("bob");
            // Carol joins "other", so world chat from the host's world "test" must not reach her.
            // The join traffic is drained next so counts start at zero.
            Connection carol = TestGame.Join("carol", "", "other");
            bob.TakeReceived();
            carol.TakeReceived();

            ChatManager.Instance.ClientSendChatMessage("hello", Channel.World);
            TestGame.Run(0.1f);
            string line = Lines(Channel.World).Single();
            Assert.All(new[] { ChatManager.FormatTimestamp(DateTime.UtcNow), "joan", "test", "hello" }, part => Assert.Contains(part, line));
            Assert.Equal((1, 0), (ChatMessagesTo(bob), ChatMessagesTo(carol)));
            SpeechBubble bubble = SpeechBubbleManager.Instance.GetComponentsInChildren<SpeechBubble>().Single();
            Assert.Same(Player.GetLocalPlayer().transform, bubble.WorldAnchor.Target);

            ChatManager.Instance.ClientSendChatMessage("hi all", Channel.Global);
            TestGame.Run(0.1f);
            Assert.Contains("hi all", Lines(Channel.Global).Single());
            // (1, 1): bob gets one more and carol her first, since the earlier count already took
            // bob's world message.
            Assert.Equal((1, 1), (ChatMessagesTo(bob), ChatMessagesTo(carol)));
        }

        [Fact]
        public void PrivateMessagesGoThroughTheWebServiceOnceEach()
        {
            TestGame.Start("pam");
            // The first word names the recipient and the rest is the text. quinn has not joined
            // yet, and pam's own copy is checked below as "pam: hi quinn".
            ChatManager.Instance.ClientSendChatMessage("quinn hi quinn", Channel.PM);
            TestGame.RunUntil(() => Lines(Channel.PM).Length == 1);
            ChatManager.Instance.ClientSendChatMessage("pam note to self", Channel.PM);
            TestGame.RunUntil(() => Lines(Channel.PM).Length == 2);

            // A message sent before its recipient joins arrives when it joins.
            Connection quinn = TestGame.Join("quinn");
            float joined = Time.time;
            int quinnMessages = 0;
            // Counts are added up because every ChatMessagesTo call drains what it counted.
            // Delivery must come within one second of game time after joining.
            TestGame.RunUntil(() => (quinnMessages += ChatMessagesTo(quinn)) == 1);
            Assert.True(Time.time < joined + 1);

            Message fromQuinn = Message.Create(MessageSendMode.Reliable, ClientToServerId.ChatMessage);
            fromQuinn.Add((int)Channel.PM);
            fromQuinn.AddString("pam hey pam");
            quinn.Send(fromQuinn);
            TestGame.RunUntil(() => Lines(Channel.PM).Length == 3);
            // Running past a whole check interval lets another check happen. The line count
            // staying at 3 shows nothing was delivered twice.
            TestGame.Run(ServerClient.PrivateMessageCheckInterval + 1);
            string[] lines = Lines(Channel.PM);
            Assert.Equal(3, lines.Length);
            Assert.Matches(@"^\[\d\d:\d\d\] pam: hi quinn$", lines[0]);
            // The sender's copy reads "name: text", the recipient's "From name: text".
            Assert.Matches(@"^\[\d\d:\d\d\] From quinn: hey pam$", lines[2]);

            // A check made while one is still running is dropped, and the watermark keeps the next
            // check from repeating what the first one found.
            var log = new ServerPlayerPrivateChatLog("pam");
            log.CheckForNewReceivedMessages();
            // Made while the first is still running, so it is dropped.
            log.CheckForNewReceivedMessages();
            TestGame.RunUntil(() => log.ChatMessages.Count > 0);
            // Starts after the first check has finished and relies on the watermark it left.
            log.CheckForNewReceivedMessages();
            TestGame.Run(0.5f);
            // Exactly one "hey pam": neither the dropped call nor the later check added a repeat.
            Assert.Equal(new[] { "hey pam" }, log.ChatMessages.Select(m => m.Message));
        }

        [Fact]
        public void TheSystemChannelFollowsTheActiveWorldsLog()
        {
            TestGame.Start("sam");
            // A fresh game's system channel already shows one line.
            Assert.Single(Lines(Channel.System));

            TestWorld().World.Log(new LocalizedString("first"));
            ChannelUI(Channel.System).gameObject.SetActive(false);
            // Turning the channel UI off and on between the two log entries must neither repeat
            // nor lose any line.
            ChannelUI(Channel.System).gameObject.SetActive(true);
            TestWorld().World.Log(new LocalizedString("second"));
            Assert.Equal(new[] { "first", "second" }, Lines(Channel.System).Skip(1).Select(l => l.Split(' ').Last()));

            var other = new World("other", new Vector2Int(32, 32));
            // Logged before the world has a handler and before the player is there, yet it shows
            // once the player switches to it.
            other.Log(new LocalizedString("elsewhere"));
            WorldHandler otherHandler = WorldManager.Instance.CreateWorldHandler(other);
            otherHandler.AddClient(Client.MyId);
            TestGame.Run(0.1f);
            Assert.Contains("elsewhere", Lines(Channel.System)[0]);
            // Two lines rather than more, so the old world's lines were replaced, not kept
            // alongside.
            Assert.Equal(2, Lines(Channel.System).Length);
            Assert.True(otherHandler.GetComponentsInChildren<ChunkRendererCluster>().Single().IsRendering);
            // Only the active world's chunk clusters render.
            Assert.All(TestWorld().GetComponentsInChildren<ChunkRendererCluster>(), c => Assert.False(c.IsRendering));

            static WorldHandler TestWorld() => WorldManager.Instance.GetWorldHandler("test");
        }

        [Fact]
        public void TheInputSendsOnTheActiveChannelWhichShowsOnlyItsLog()
        {
            TestGame.Start("ivy");
            ChatUI chat = ChatUI.Instance;
            TMP_InputField input = chat.GetComponentsInChildren<TMP_InputField>(true).Single();
            int switches = 0;
            chat.ActiveChannelChanged += _ => switches++;

            // The channel tabs of the scene.
            foreach (string tab in new[] { "PM Channel", "Global Channel", "Global Channel" })
                GameObject.Find(tab).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(2, switches);
            Assert.Equal(new[] { "Global Log" }, chat.GetComponentsInChildren<ChatLog>().Select(l => l.name));

            chat.ShowInput(true);
            // Opening the input also pulls the drag area out to 90 units.
            Assert.Equal((true, 90f), (input.gameObject.activeSelf, chat.DragArea.DragProgressUnits));
            input.text = "   ";
            input.onSubmit.Invoke(input.text);
            // A submit of only spaces sends nothing and leaves the text in place.
            Assert.Equal("   ", input.text);
            input.text = " hi ";
            input.onSubmit.Invoke(input.text);
            Assert.Equal("", input.text);
            TestGame.Run(0.1f);
            // " hi " was sent trimmed, and the box was cleared.
            Assert.EndsWith("hi", Lines(Channel.Global).Single());

            input.onDeselect.Invoke(input.text);
            Assert.False(input.gameObject.activeSelf);
            chat.ShowInput(true);
            input.text = "draft";
            // With a draft in the box, losing focus keeps the input open. Dragging the area to 0
            // closes it anyway.
            input.onDeselect.Invoke(input.text);
            Assert.True(input.gameObject.activeSelf);
            chat.DragArea.SetDragProgressUnits(0);
            Assert.False(input.gameObject.activeSelf);
        }

        [Fact]
        public void EmotesShowTheirLineAndPlayOnTheirPlayerAndUnknownCommandsAreAnswered()
        {
            TestGame.Start("emma");
            Connection bob = TestGame.Join("bob");

            ChatManager.Instance.ClientSendChatMessage("/dab", Channel.World);
            Message fromBob = Message.Create(MessageSendMode.Reliable, ClientToServerId.ChatMessage);
            fromBob.Add((int)Channel.World);
            fromBob.AddString("/facepalm");
            bob.Send(fromBob);
            TestGame.Run(0.1f);

            string[] lines = Lines(Channel.World);
            // The sender's own emote line uses the localized self text. Bob's "/facepalm" follows
            // as the next line.
            Assert.Contains(LocalizationManager.Instance.Localize("emote.dab.execute.self"), lines[0]);
            Assert.Contains("bob", lines[1]);
            // The local player's action parameter holds the Dab value, while bob's Animator plays
            // Facepalm on layer 3.
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.Dab, Player.GetLocalPlayer().GetComponentsInChildren<Animator>().Single().GetInteger("action"));
            Assert.True(Player.Players[bob.Id].GetComponentsInChildren<Animator>().Single().GetCurrentAnimatorStateInfo(3).IsName("Facepalm"));

            Message unknownEmote = Message.Create(MessageSendMode.Reliable, ServerToClientId.Emote);
            unknownEmote.AddString("bob");
            unknownEmote.AddString("wave");
            // The server sends an emote with a name the client has no entry for straight to the
            // local client.
            Server.Instance.Send(unknownEmote, Client.MyId);
            ChatManager.Instance.ClientSendChatMessage("/nope", Channel.World);
            TestGame.Run(0.1f);
            lines = Lines(Channel.World);
            Assert.Contains("emote.wave.execute.other", lines[2]);
            Assert.Contains("/nope", lines[3]);
            // The unknown emote gets a line built from its raw key, and the unknown command a
            // reply naming it. Bob's Facepalm is left playing.
            Assert.True(Player.Players[bob.Id].GetComponentsInChildren<Animator>().Single().GetCurrentAnimatorStateInfo(3).IsName("Facepalm"));
        }
    }
}
