/*
 * Each test builds a fresh database in its own temporary directory, copies the sample hand
 * histories into a watch folder inside it, runs the program's directory processing over that
 * folder and then reads back what was stored. Process resolves the model from the database's own
 * services and calls ProcessDirectoryAsync with default filter, processing and cumulative-stats
 * options. Repository opens a separate repository for checking the stored rows. Tests read
 * failures from the returned results' Exceptions rather than from a thrown exception. Dispose
 * removes the whole directory, watch folder included.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;
using Xunit;

namespace PokerShowdown.Tests
{
    public class ProcessingTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for every test, so each test gets its own
        /// database. The field initializer runs before the constructor, so _db.Directory is already
        /// set when the watch folder is built from it.
        /// </summary>
        private readonly TestDatabase _db = new TestDatabase();
        private readonly string _folder;

        public ProcessingTests()
        {
            _folder = Path.Combine(_db.Directory, "watch");
            TestDatabase.CopyTestData(_folder, "hands");
        }

        public void Dispose() => _db.Dispose();

        private Task<ProcessingResults> Process(string folder)
        {
            var model = _db.Services.GetRequiredService<IModel>();
            return model.ProcessDirectoryAsync(folder, new FilterAndOptions(), new ProcessingOptions(), new CumulativeStatsOptions());
        }

        /// <summary>
        /// Each call opens a new repository, which the caller disposes with using; the NoTracking
        /// sets read what processing has committed.
        /// </summary>
        private IShowdownRepository Repository() => _db.Services.GetRequiredService<IContextFactory>().Create();

        [Fact]
        public async Task ProcessingAFolderStoresGamesPlayersEquitiesAndStats()
        {
            ProcessingResults results = await Process(_folder);
            Assert.Empty(results.Exceptions);
            // The unsupported site's file counts as processed and yields no game.
            Assert.Equal(3, results.number_files_processed);
            // Three games are stored below but only two count as processable; the third stored
            // game is the excluded hand without a showdown, checked further down.
            Assert.Equal(2, results.number_processable_games);
            using (var repo = Repository())
            {
                // Include loads each game's PlayerGames and their PlayerRounds in the same query.
                // Ordering by GameId keeps the indexes stable, so games[1] is always the hand
                // without a showdown.
                var games = repo.GamesNoTracking.Include(g => g.PlayerGames.Select(pg => pg.PlayerRounds)).OrderBy(g => g.GameId).ToList();
                Assert.Equal(new long[] { 254000000001, 254000000002, 254000000003 }, games.Select(g => g.GameId).ToArray());
                Assert.Equal(new[] { "alicePS", "bobPS", "carolPS", "davePS", "erinPS" }, repo.PlayersNoTracking.Select(p => p.Key).OrderBy(k => k).ToArray());
                Assert.Equal(3, repo.HandHistoriesNoTracking.Count());

                // Heads-up all-in: AA against KK is about 82 to 18 pre-flop; KK hits a set on the river.
                var headsUp = games[0];
                Assert.Equal(4f, headsUp.AmtPot);
                var alice = headsUp.PlayerGames.Single(pg => pg.PlayerKey == "alicePS");
                var bob = headsUp.PlayerGames.Single(pg => pg.PlayerKey == "bobPS");
                // Round 0 is pre-flop, and the range allows for the float result of the equity
                // calculation.
                Assert.InRange(alice.PlayerRounds.Single(r => r.Round == 0).ExEq, 81.5f, 82.5f);
                Assert.Equal(1, bob.Won);
                // Both flags follow pre-flop equity, not the result: the favourite is marked for a
                // good bet even though the other player won the pot.
                Assert.Equal(1, alice.PlayerRounds.Single(r => r.Round == 0).GoodBet);
                Assert.Equal(1, bob.PlayerRounds.Single(r => r.Round == 0).BadBet);
                Assert.Equal(1, alice.Bb);
                Assert.Equal(1, bob.So);
                // By round 3 every card is dealt, so the made set holds a certain 100.
                Assert.Equal(100, bob.PlayerRounds.Single(r => r.Round == 3).ExEq);

                // Equities of the shown-down players sum to 100 on every street, three-way too.
                foreach (var game in new[] { games[0], games[2] })
                    for (int round = 0; round < 4; round++)
                        Assert.InRange(game.PlayerGames.Sum(pg => pg.PlayerRounds.Single(r => r.Round == round).ExEq), 99.9f, 100.1f);

                // The hand without a showdown is stored excluded, with its reason.
                Assert.All(games[1].PlayerGames, pg => Assert.Equal("Not a showdown", pg.ExcludeReason));
                // Exclude is stored as a number, so it is compared with 1.
                Assert.All(games[1].PlayerGames, pg => Assert.Equal(1, pg.Exclude));

                Assert.Equal(15, repo.CumulativeStatsNoTracking.Count(cs => cs.Type != CumulativeStatsType.DbStats));
            }
        }

        [Fact]
        public async Task AFailingHandIsRecordedAndTheNextHandOfItsFileIsStoredWithBracesInThePath()
        {
            // The braces in the folder name must not disturb processing: the good hand after the
            // failing one still has to be stored.
            string folder = Path.Combine(_db.Directory, "watch {1}");
            TestDatabase.CopyTestData(folder, "broken");
            ProcessingResults results = await Process(folder);
            // Assert.Single checks there is exactly one exception and returns it for the type
            // check.
            Assert.IsType<FileProcessingException>(Assert.Single(results.Exceptions));
            using (var repo = Repository())
                Assert.Equal(254000000031, repo.GamesNoTracking.Single().GameId);
        }

        [Fact]
        public async Task EachAllInLevelOpensItsOwnSidePot()
        {
            // gina is all-in for $0.20 and hank for $0.50, ivan and jill put in $1 each: the pots
            // are $0.80, $0.90 and $1, and hank can win the first two only.
            string folder = Path.Combine(_db.Directory, "fourway");
            TestDatabase.CopyTestData(folder, "fourway");
            Assert.Empty((await Process(folder)).Exceptions);
            using (var repo = Repository())
            {
                var rounds = repo.PlayerRoundsNoTracking.Where(r => r.Round == 0).ToList();
                // Worked numbers: 0.80 + 0.90 = 1.70 for the player who can win the first two
                // pots, and 0.80 + 0.90 + 1.00 = 2.70 for a player covering all three. Precision 3
                // compares to three decimal places.
                Assert.Equal(1.7f, rounds.Single(r => r.PlayerGameKey.StartsWith("hank")).AvailablePot, 3);
                Assert.Equal(2.7f, rounds.Single(r => r.PlayerGameKey.StartsWith("ivan")).AvailablePot, 3);
            }
        }

        [Fact]
        public async Task ProcessingTheSameFolderTwiceUpdatesRatherThanDuplicates()
        {
            await Process(_folder);
            ProcessingResults again = await Process(_folder);
            Assert.Empty(again.Exceptions);
            using (var repo = Repository())
            {
                Assert.Equal(3, repo.GamesNoTracking.Count());
                // 7 = 2 in the heads-up hand + 3 in the three-way hand + the 2 left for the hand
                // without a showdown, the same counts as after one run.
                Assert.Equal(7, repo.PlayerGamesNoTracking.Count());
                Assert.Equal(3, repo.HandHistoriesNoTracking.Count());
                Assert.Equal(15, repo.CumulativeStatsNoTracking.Count(cs => cs.Type != CumulativeStatsType.DbStats));
            }
        }
    }
}
