/*
 * Tests that need no database check the plain rules of CommonLibStandard objects. They cover
 * progress reporting, merging of processing results, the timestamp fallback, exclusion reasons,
 * starting-hand equality and the Utility helpers. Each test builds its objects in memory, calls
 * one or two methods and checks the resulting fields, so a failure points at the rule that
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonLibStandard;
using Xunit;

namespace PokerShowdown.Tests
{
    public class CommonRulesTests
    {
        [Fact]
        public void ProgressReportsWholePercentagesOnChangeAndResetsAtTheEnd()
        {
            var reported = new List<int>();
            var progress = new Progress { Total = 200, Callback = reported.Add };
            // With Total 200, 37 finished is 18.5 percent and is reported as 18, so the fraction
            // is cut rather than rounded. One more gives 38/200 = 19, and reaching 200 reports 0
            // instead of 100 while Current keeps 200.
            progress.AddNumberFinished(37);
            progress.AddNumberFinished(1);
            progress.AddNumberFinished(162);
            Assert.Equal(new[] { 18, 19, 0 }, reported);
            Assert.Equal(200, progress.Current);
        }

        [Fact]
        public void ProcessingResultsAccumulateCountersAndOverwriteKeyedEntries()
        {
            var a = new ProcessingResults { number_game_inserts = 2, number_files_processed = 1 };
            a.HandHistories["k"] = new HandHistory();
            var replacement = new HandHistory();
            var b = new ProcessingResults { number_game_inserts = 3, number_files_processed = 1 };
            b.HandHistories["k"] = replacement;
            b.Exceptions.Add(new Exception("x"));
            // The + operator folds b into a and returns a itself. Counters add (2 + 3 = 5, 1 + 1 =
            // 2), b's entry replaces a's under the same key, and b's one exception is appended.
            var sum = a + b;
            Assert.Same(a, sum);
            Assert.Equal(5, a.number_game_inserts);
            Assert.Equal(2, a.number_files_processed);
            Assert.Same(replacement, a.HandHistories["k"]);
            Assert.Single(a.Exceptions);

            // The rate and the shown time take the hours too: 750 games in 1 h 2 min 30 s.
            var run = new ProcessingResults { number_processable_games = 750, processing_time = new TimeSpan(1, 2, 30) };
            // 1 h 2 min 30 s is 3750 seconds, and 750 / 3750 gives 0.2 games per second.
            Assert.Contains("Processing Time: 1 hours, 2 minutes, 30 seconds, for 750 processable games (0.2 games/sec)", run.ToString());
        }

        [Fact]
        public void ATimestampThatDoesNotParseTakesTheEarliestSqlDate()
        {
            var game = new Game { SiteKey = "PS", GameId = 7, TimestampStr = "not a date" };
            // PostProcess falls back to 1 January 1753 for both TimestampDt and Day when the text
            // does not parse, and still builds Key as SiteKey followed by GameId.
            game.PostProcess();
            Assert.Equal(new DateTime(1753, 1, 1), game.TimestampDt);
            Assert.Equal(new DateTime(1753, 1, 1), game.Day);
            Assert.Equal("PS7", game.Key);
        }

        [Fact]
        public void DetermineExcludeTakesTheFirstFailingReason()
        {
            var game = new Game { GameId = 1, TimestampDt = new DateTime(2025, 8, 12) };
            var pg = new PlayerGame(game, new Player("bob", "PS"));
            // Each call runs the checks again in order and records the first that fails: no
            // players at showdown, then this player not at showdown, then unknown hole cards,
            // since HoleCards is never set.
            pg.DetermineExclude();
            Assert.Equal("Not a showdown", pg.ExcludeReason);

            game.NumberAtShowdown = 2;
            pg.DetermineExclude();
            Assert.Equal("Not a showdown involving bob", pg.ExcludeReason);

            pg.IsShowdown = true;
            pg.DetermineExclude();
            Assert.Equal(1, pg.Exclude);
            Assert.Equal("Unknown showdown player cards (mucked)", pg.ExcludeReason);
        }

        [Fact]
        public void StartingHandsPermutationsAndOrderFreeEquality()
        {
            var hands = new StartingHands(new[] { new Hand(52, 48), new Hand(1, 2) });
            // Hand(52, 48) shows as As Ks and Hand(1, 2) as 2h 2d. The 2 x 2 card orders give four
            // strings, with the first hand's order changing fastest.
            Assert.Equal(new[] { "As Ks 2h 2d", "Ks As 2h 2d", "As Ks 2d 2h", "Ks As 2d 2h" }, hands.GetPermutations());
            Assert.True(hands == hands.ReverseHands());
            Assert.Equal(hands.GetHashCode(), hands.ReverseHands().GetHashCode());
            // Duplicates count as once, in the hash as in Equals.
            var repeated = new StartingHands(new[] { new Hand(52, 48), new Hand(52, 48), new Hand(1, 2) });
            Assert.True(hands == repeated);
            Assert.Equal(hands.GetHashCode(), repeated.GetHashCode());
            Assert.False(hands == new StartingHands(new[] { new Hand(52, 48), new Hand(1, 3) }));
        }

        [Fact]
        public void UtilitySplitsPlayerKeysAndHashesFiles()
        {
            // The site is taken from the tail of the player key, so XPSPS splits into player XPS
            // and site PS rather than at the first PS.
            Assert.Equal("PS", Utility.GetSiteFromPlayerKey("XPSPS"));
            Assert.Equal("XPS", Utility.GetPlayerNameFromPlayerKey("XPSPS"));
            // For Per_Month the timestamp text is the month name and year, which is parsed back to
            // the first of that month.
            var cs = new CumulativeStats("bobFTP", CumulativeStatsType.Per_Month, new DateTime(2025, 8, 1).ToString("MMMM yyyy"));
            Assert.Equal("bob", cs.Player.PlayerName);
            Assert.Equal(new DateTime(2025, 8, 1), cs.TimestampDt);

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Utility.GetFileHash(file));
            File.Delete(file);
            // 1700 falls before the 1753 floor, so it is rejected, while a 2025 date passes.
            Assert.False(Utility.IsValidSqlDateTimeNative("1700/01/01 10:00:00"));
            Assert.True(Utility.IsValidSqlDateTimeNative("2025/08/12 10:00:00"));
        }
    }
}
