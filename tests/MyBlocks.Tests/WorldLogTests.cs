/*
 * Checks that WorldLog trims itself to its newest MaxLogEntries entries and when its
 * LogMessageAdded event fires. It also checks that a JSON round trip keeps timestamps and message
 * text and leaves the loaded log able to take new entries.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoenixLib.Localization;
using Xunit;

namespace MyBlocks.Tests
{
    public class WorldLogTests
    {
        [Fact]
        public void KeepsTheNewest100EntriesAndRaisesLogMessageAddedAfterTheTrim()
        {
            var log = new WorldLog();
            int countSeen = 0;
            // The handler records the count at the moment the event fires, which shows whether
            // trimming has already happened.
            log.LogMessageAdded += _ => countSeen = log.LogMessages.Count;

            // 101 entries is one more than the limit of 100, so entry 0 must be dropped and
            // entries 1 to 100 kept.
            for (int i = 0; i < 101; i++)
                log.Add(new LocalizedString("entry " + i));

            Assert.Equal(WorldLog.MaxLogEntries, countSeen);
            Assert.Equal("entry 1", log.LogMessages.First().Message.Key);
            Assert.Equal("entry 100", log.LogMessages.Last().Message.Key);
        }

        [Fact]
        public void RoundTripsThroughJsonUnderItsOwnNamesAndStillAcceptsEntries()
        {
            var log = new WorldLog();
            var message = new LocalizedString("system_player_join");
            message.UpdateKeyValue("USERNAME", "ann");
            log.Add(message);

            string json = JsonConvert.SerializeObject(log);
            // The JSON uses the names Messages, Time and Message rather than the LogMessages and
            // Timestamp property names.
            JObject entry = (JObject)JObject.Parse(json)["Messages"][0];
            Assert.NotNull(entry["Time"]);
            Assert.NotNull(entry["Message"]);

            WorldLog loaded = JsonConvert.DeserializeObject<WorldLog>(json);
            WorldChatLogEntry loadedEntry = loaded.LogMessages.Single();
            Assert.Equal(log.LogMessages.Single().Timestamp, loadedEntry.Timestamp);
            Assert.Equal(message.ToString(), loadedEntry.Message.ToString());

            // Adding to the deserialized log checks that its list and its event still work after
            // loading.
            WorldChatLogEntry added = null;
            loaded.LogMessageAdded += e => added = e;
            loaded.Add(new LocalizedString("system_player_left"));
            Assert.Equal(2, loaded.LogMessages.Count);
            Assert.NotNull(added);
        }
    }
}
