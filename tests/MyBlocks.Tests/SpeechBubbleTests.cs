/*
 * Checks SpeechBubbleManager's line wrapping, cropping, appending, following and pooling of
 * bubbles. Each test resets the engine, builds the bubbles with GameScene.BuildSpeechBubbles and
 * creates a speaker transform. ActiveBubbles counts only active bubbles, while Text also reads
 * text from inactive children.
 */
using System.Linq;
using Host;
using MyBlocks.Chat.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class SpeechBubbleTests
    {
        private readonly SpeechBubbleManager _manager;
        private readonly Transform _speaker;

        public SpeechBubbleTests()
        {
            Engine.Reset();
            _manager = GameScene.BuildSpeechBubbles();
            _speaker = new GameObject("Speaker").transform;
        }

        /// <summary>
        /// Unity's GetComponentsInChildren skips inactive objects by default, so pooled bubbles are
        /// not counted.
        /// </summary>
        private SpeechBubble[] ActiveBubbles => _manager.GetComponentsInChildren<SpeechBubble>();

        /// <summary>
        /// includeInactive is true, so a bubble's text can still be read after it is hidden.
        /// </summary>
        private static string Text(SpeechBubble bubble) => bubble.GetComponentsInChildren<TextMeshProUGUI>(true).Single().text;

        [Fact]
        public void LongTextIsWrappedAt32CharactersAndLongWordsAreHyphenated()
        {
            _manager.ShowSpeechBubble("the quick brown fox jumps over the lazy dog", _speaker, Vector3.up, 5);
            // "the quick brown fox jumps over" is 30 characters, and adding " the" would make 34,
            // past 32, so the line breaks there.
            Assert.Equal("the quick brown fox jumps over\nthe lazy dog", Text(ActiveBubbles.Single()));

            _manager.ClearSpeechBubbles();
            _manager.ShowSpeechBubble(new string('x', 70), _speaker, Vector3.up, 5);
            // A word longer than 32 is cut every 32 characters with a hyphen: 70 = 32 + 32 + 6.
            Assert.Equal(new string('x', 32) + "-\n" + new string('x', 32) + "-\n" + new string('x', 6), Text(ActiveBubbles.Single()));

            _manager.ClearSpeechBubbles();
            _manager.ShowSpeechBubble(new string('x', 50) + " " + new string('y', 14), _speaker, Vector3.up, 5);
            // The 50 x's split into 32 and 18. Adding " " and the 14 y's would make 33, so the y's
            // start a new line.
            Assert.Equal(new string('x', 32) + "-\n" + new string('x', 18) + "\n" + new string('y', 14), Text(ActiveBubbles.Single()));
        }

        [Fact]
        public void AMessageIsCroppedToFourLinesFromTheTopAndAppendedTextFromTheBottom()
        {
            _manager.ShowSpeechBubble("1\n2\n3\n4\n5\n6", _speaker, Vector3.up, 5);
            // Only the first four lines are kept, and "..." marks the cut on the fourth.
            Assert.Equal("1\n2\n3\n4...", Text(ActiveBubbles.Single()));

            _manager.ShowSpeechBubble("5\n6", _speaker, Vector3.up, 5);
            // Appended text keeps the last four lines of the combined text: 3, "4...", 5 and 6.
            Assert.Equal("3\n4...\n5\n6", Text(ActiveBubbles.Single()));
        }

        [Fact]
        public void EachTargetHasOneBubbleThatFollowsItAndHidesIntoThePoolItsTimeAfterTheLastText()
        {
            _manager.ShowSpeechBubble("hello", _speaker, Vector3.up, 5);
            Engine.RunFrame(3);
            // Text added to the same speaker goes into its existing bubble on a new line and
            // restarts the 5 s timer.
            _manager.ShowSpeechBubble("again", _speaker, Vector3.up, 5);
            SpeechBubble bubble = ActiveBubbles.Single();
            Assert.Equal("hello\nagain", Text(bubble));

            _speaker.position = new Vector3(3, 4, 0);
            Engine.RunFrame(4.9f);
            // The bubble follows the speaker at its offset: (3, 4, 0) + up = (3, 5, 0).
            Assert.Equal(new Vector3(3, 5, 0).ToString(), bubble.transform.position.ToString());

            // 5.1 s after the last text the bubble is hidden into the pool, and its text is
            // cleared to null.
            Engine.RunFrame(0.2f);
            Assert.Empty(ActiveBubbles);
            Assert.Null(Text(bubble));

            _manager.ShowSpeechBubble("new", new GameObject("Other").transform, Vector3.up, 5);
            // A new speaker reuses the pooled bubble rather than creating another one.
            Assert.Same(bubble, ActiveBubbles.Single());
            Assert.Equal("new", Text(bubble));
        }
    }
}
