/*
 * Tests run the business model over hand-history files processed into a TestDatabase and check the
 * stats, filter lists, showdown display and file maintenance that come out. ProcessedDatabase
 * copies the named test data folders into a watch folder, processes them through IModel and fails
 * if any exception is reported. ModelQueryTests shares one such database across its tests through
 * a class fixture, so those tests only read. ModelMaintenanceTests change the data, so each builds
 * its own database, and the file-moving test points local application data at the test directory
 * and restores it afterwards.
 */
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// A database filled by processing the test hand histories: the August hands (6-max, $0.01/$0.02)
    /// and a September heads-up hand ($0.05/$0.10) between alice and frank.
    /// </summary>
    public sealed class ProcessedDatabase : IDisposable
    {
        public TestDatabase Db { get; } = new TestDatabase();
        /// <summary>
        /// IModel is resolved from the services on each access rather than held.
        /// </summary>
        public IModel Model => Db.Services.GetRequiredService<IModel>();

        public ProcessedDatabase() : this(new[] { "hands", "more" }) { }

        internal ProcessedDatabase(params string[] dataFolders)
        {
            string folder = Path.Combine(Db.Directory, "watch");
            TestDatabase.CopyTestData(folder, dataFolders);
            // Result blocks until processing ends; an empty Exceptions list is the precondition
            // for every test that uses this data.
            Assert.Empty(Model.ProcessDirectoryAsync(folder, new FilterAndOptions(), new ProcessingOptions(), new CumulativeStatsOptions()).Result.Exceptions);
        }

        public IShowdownRepository Repository() => Db.Services.GetRequiredService<IContextFactory>().Create();

        public void Dispose() => Db.Dispose();
    }

    public class ModelQueryTests : IClassFixture<ProcessedDatabase>
    {
        private readonly ProcessedDatabase _data;

        public ModelQueryTests(ProcessedDatabase data) => _data = data;

        /// <summary>
        /// Summarises a row as player key, period text and game count, e.g. alicePS August 2025 2.
        /// </summary>
        private static string Row(CumulativeStats cs) => cs.PlayerKey + " " + cs.TimestampStr + " " + cs.NG;

        /// <summary>
        /// Sets SelectedMode on the caller's filters as a side effect and copies the flop-player
        /// exclusion into the stats options so both calls agree. Returns one page of rows together
        /// with the total count, both from the same repository.
        /// </summary>
        private (List<CumulativeStats> rows, int count) Stats(string mode, FilterAndOptions filters, PagingInfo paging = null)
        {
            filters.SelectedMode = mode;
            var csOptions = new CumulativeStatsOptions { CumulativeStatsPeriod = mode, exclude_more_flop_players_than_showdown = filters.exclude_more_flop_players_than_showdown };
            using (var repo = _data.Repository())
                return (_data.Model.GetCumulativeStats(repo, filters, csOptions, paging), _data.Model.GetCumulativeStatsCount(repo, filters, csOptions));
        }

        [Theory]
        [InlineData("Per_Day", "09-03-2025", "08-12-2025")]
        [InlineData("Per_Month", "September 2025", "August 2025")]
        public void PeriodicStatsComeNewestPeriodFirstAndFilterByGameType(string mode, string september, string august)
        {
            var (rows, count) = Stats(mode, new FilterAndOptions());
            // There are seven rows in all. September holds two of them, alice and frank from the
            // heads-up hand, and they come before August, so the newest period is first.
            Assert.Equal(7, count);
            Assert.Equal(new[] { september, september, august }, rows.Take(3).Select(r => r.TimestampStr));
            // alice played two August hands, hence NG 2.
            Assert.Equal("alicePS " + august + " 2", Row(rows[2]));

            // A game-type filter recalculates from the games: only the heads-up hand is left.
            var (heads_up, heads_up_count) = Stats(mode, new FilterAndOptions { SelectedGameType = "HU" });
            // Only alice and frank played the heads-up hand, one game each; the rows are sorted
            // here because their order is not part of the check.
            Assert.Equal(2, heads_up_count);
            Assert.Equal(new[] { "alicePS " + september + " 1", "frankPS " + september + " 1" }, heads_up.Select(Row).OrderBy(r => r));

            var (page, _) = Stats(mode, new FilterAndOptions(), new PagingInfo { CurrentPage = 2, ItemsPerPage = 3 });
            // Page 2 at three per page must equal rows four to six of the unpaged list, so paging
            // keeps the same order.
            Assert.Equal(rows.Skip(3).Take(3).Select(Row), page.Select(Row));

            // The caller's own player selection survives a recalculation.
            var frank = new FilterAndOptions { SelectedGameType = "HU", SelectedPlayerKeys = { "frankPS" } };
            Assert.Equal("frankPS " + september + " 1", Row(Stats(mode, frank).rows.Single()));
            // The selection is still exactly frankPS after the call.
            Assert.Equal(new[] { "frankPS" }, frank.SelectedPlayerKeys);
        }

        [Fact]
        public void AllTimeStatsFilterByPlayerSiteAndLevelAndPage()
        {
            var (rows, count) = Stats("All_Time", new FilterAndOptions());
            // There are six players, with alice first at three games: two in August and one in
            // September.
            Assert.Equal(6, count);
            Assert.Equal("alicePS All_Time 3", Row(rows[0]));

            // SelectedPlayerKey takes the bare name and SelectedSiteKey the site; together they
            // match alicePS.
            var (alice, alice_count) = Stats("All_Time", new FilterAndOptions { SelectedPlayerKey = "alice", SelectedSiteKey = "PS" });
            Assert.Equal(1, alice_count);
            Assert.Equal("alicePS All_Time 3", Row(alice.Single()));
            Assert.Equal(0, Stats("All_Time", new FilterAndOptions { SelectedSiteKey = "FTP" }).count);

            var (level, level_count) = Stats("All_Time", new FilterAndOptions { SelectedLevelKey = "0.02/0.01" });
            // frank only played the $0.05/$0.10 hand, so this level leaves five players, and alice
            // keeps only her two August games.
            Assert.Equal(5, level_count);
            Assert.DoesNotContain(level, r => r.PlayerKey == "frankPS");
            Assert.Equal("alicePS All_Time 2", Row(level.Single(r => r.PlayerKey == "alicePS")));

            var (page, _) = Stats("All_Time", new FilterAndOptions(), new PagingInfo { CurrentPage = 3, ItemsPerPage = 4 });
            // Page 3 at four per page starts at row nine, past the six rows, so it is empty.
            Assert.Empty(page);
        }

        [Fact]
        public void FilterListsComeFromTheStoredGames()
        {
            var model = _data.Model;
            using (var repo = _data.Repository())
            {
                Assert.Equal(new[] { "PS" }, model.GetPokerRooms(repo));
                // The player list leads with an entry whose key is null, shown here as empty,
                // followed by the keys in order; with an unknown site only that entry is left.
                Assert.Equal(new[] { "", "alicePS", "bobPS", "carolPS", "davePS", "erinPS", "frankPS" }, model.GetPlayerList(repo, new FilterAndOptions()).Select(p => p.Key ?? ""));
                Assert.Equal(new[] { "" }, model.GetPlayerList(repo, new FilterAndOptions { SelectedSiteKey = "FTP" }).Select(p => p.Key ?? ""));
                Assert.Equal(Enum.GetNames(typeof(eGameType)), model.GetGameTypes());
                // Levels are keyed big blind first, as BB/SB.
                Assert.Equal(new[] { "0.02/0.01", "0.1/0.05" }, model.GetLevels(repo, null));
                Assert.Single(model.GetBuyIns(repo, null));
            }
        }

        [Fact]
        public void AStatsRowLeadsToItsShowdownsAndTheirHandHistory()
        {
            // As the main window does: the showdowns of alice's August day, then the hand of the
            // one in September.
            var (rows, _) = Stats("Per_Day", new FilterAndOptions());
            Game game;
            using (var repo = _data.Repository())
            {
                var august = rows.Single(r => r.PlayerKey == "alicePS" && r.TimestampStr == "08-12-2025");
                var filters = new FilterAndOptions { SelectedMode = "Per_Day", SelectedPlayerKeys = { august.PlayerKey }, Timestamp = august.TimestampDt };
                // Filtering by the row's mode, player and timestamp picks out that day's single
                // showdown.
                Assert.Equal("PS254000000001", repo.GetShowdownDisplayQuery(filters).Single().GameKey);
                Assert.Equal(1, repo.GetShowdownDisplayCount(filters));

                var september = rows.Single(r => r.PlayerKey == "frankPS");
                filters = new FilterAndOptions { SelectedMode = "Per_Day", SelectedPlayerKeys = { september.PlayerKey }, Timestamp = september.TimestampDt };
                // The game is read inside the repository and used after the repository is
                // disposed.
                game = repo.GetShowdownDisplayQuery(filters).Single().Game;
            }

            // The text is that one hand only, not the other hands from the same files, which is
            // why #254000000001 is absent.
            string text = _data.Model.GetHandHistory(game).Hh;

            Assert.StartsWith("PokerStars Hand #254000000010:", text);
            Assert.Contains("frank: shows [Ac Kd] (high card Ace)", text);
            Assert.DoesNotContain("#254000000001", text);
        }

        [Fact]
        public void TheTotalsRowWeighsEachPlayersAveragesByItsCounts()
        {
            using (var repo = _data.Repository())
            {
                var players = repo.CumulativeStatsNoTracking.Where(cs => cs.Type == CumulativeStatsType.All_Time).ToList();
                var totals = ((PokerShowdown_BusinessLogic.Model)_data.Model).CalculateDbStats(new ProcessingOptions()).CumulativeStats.Single();
                int ns = players.Sum(cs => cs.NS);
                // Averages are weighted by showdowns. For example, 10 over 1 showdown and 20 over
                // 3 give (10 + 60) / 4 = 17.5, not the plain mean of 15. ASHS is weighted by games
                // instead.
                Assert.Equal(players.Sum(cs => cs.ANBW * cs.NS) / ns, totals.ANBW, 3);
                Assert.Equal(players.Sum(cs => cs.AEXNBW * cs.NS) / ns, totals.AEXNBW, 3);
                Assert.Equal(players.Sum(cs => cs.ASHS * cs.NG) / players.Sum(cs => cs.NG), totals.ASHS, 3);
                Assert.Equal(players.Sum(cs => cs.NAS * cs.NS) / ns, totals.NAS);
            }

            // Without options the batch takes the defaults.
            var calculator = _data.Db.Services.GetRequiredService<StatsCalculator.IStatsCalculator>();
            // Only filters are passed, so the batch must supply its own default options.
            var batch = calculator.CalculateCumulativeStatsLinqToSqlBatch(new FilterAndOptions { SelectedPlayerKeys = { "frankPS" } });
            Assert.Empty(batch.Exceptions);
            Assert.NotEmpty(batch.CumulativeStats);
        }

        [Fact]
        public void MadeHandsCountEveryPairAndBothTrips()
        {
            var model = (PokerShowdown_BusinessLogic.Model)_data.Model;
            var threePairs = new List<string> { "Ah", "Kd", "Ac", "Ks", "Qh", "Qd", "2c" };
            // The hole cards are the first two and the board the next five. Aces, kings and queens
            // make three pairs, which still count as two pair.
            Assert.True(model.isTwoPair(threePairs.GetRange(0, 2), threePairs.GetRange(2, 5)));
            var twoTrips = new List<string> { "Ah", "Kd", "Ac", "Ks", "Ad", "Kh", "2c" };
            // Trip aces and trip kings together count as a full house.
            Assert.True(model.isFullHouse(twoTrips.GetRange(0, 2), twoTrips.GetRange(2, 5)));
        }

        [Fact]
        public async Task PlayerWithMostGamesIsTheDefaultPlayer()
        {
            // alice, with three games, is expected as the default player.
            Assert.Equal("alicePS", (await _data.Model.GetPlayerWithMostShowdownsAsync(true)).Key);
        }
    }

    public class ModelMaintenanceTests
    {
        private static List<string> AllStats(ProcessedDatabase data)
        {
            // Turns each stats row other than DbStats into one string of key and counters, sorted
            // so the comparison does not depend on row order.
            using (var repo = data.Repository())
                return repo.CumulativeStatsNoTracking.Where(cs => cs.Type != CumulativeStatsType.DbStats).ToList()
                    .Select(cs => $"{cs.Key} {cs.NG} {cs.NS} {cs.NBB} {cs.NSO} {cs.ANBW}").OrderBy(s => s).ToList();
        }

        [Fact]
        public async Task ReprocessingAllFilesGivesTheSameStats()
        {
            using (var data = new ProcessedDatabase("more"))
            {
                var before = AllStats(data);
                ProcessingResults results = await data.Model.ReprocessAllFiles(new FilterAndOptions(), new ProcessingOptions(), new CumulativeStatsOptions());
                Assert.Empty(results.Exceptions);
                Assert.Equal(6, before.Count);
                // Reprocessing rebuilds the same six rows and keeps a single stored hand history,
                // so nothing is counted twice.
                Assert.Equal(before, AllStats(data));
                using (var repo = data.Repository())
                    Assert.Equal(1, repo.HandHistoriesNoTracking.Count());
            }
        }

        [Fact]
        public void DeletingTheDatabaseDataEmptiesIt()
        {
            using (var data = new ProcessedDatabase("more"))
            {
                // Afterwards, every table checked below, from games to player rounds, must be
                // empty.
                data.Model.DeletePSDatabaseData();
                using (var repo = data.Repository())
                {
                    Assert.Equal(0, repo.GamesNoTracking.Count() + repo.PlayerGamesNoTracking.Count() + repo.PlayersNoTracking.Count());
                    Assert.Equal(0, repo.HandHistoriesNoTracking.Count() + repo.CumulativeStatsNoTracking.Count() + repo.PlayerRoundsNoTracking.Count());
                }
            }
        }

        [Fact]
        public async Task MovingFilesPutsThemInTheProcessedFolderUnderLocalApplicationData()
        {
            using (var db = new TestDatabase())
            {
                string folder = Path.Combine(db.Directory, "watch");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
                File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
                File.WriteAllText(Path.Combine(folder, "notes.log"), "not a hand history");
                string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the processed
                // folder lands under the test directory. The finally block restores the variable
                // because it is shared by the whole process.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", db.Directory);
                try
                {
                    var model = db.Services.GetRequiredService<IModel>();
                    // Without MoveFiles set, nothing moves.
                    Assert.Equal(0, (await model.MoveFilesAsync(folder, new ProcessingOptions())).number_files_moved);
                    ProcessingResults results = await model.MoveFilesAsync(folder, new ProcessingOptions { MoveFiles = true });
                    Assert.Equal(2, results.number_files_moved);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
                }
                // The two .txt files move, while the .log file stays.
                Assert.Equal(new[] { "notes.log" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                string processed = Path.Combine(db.Directory, "PokerShowdown", "processed_by_ps");
                Assert.Equal("b", File.ReadAllText(Path.Combine(processed, "b.txt")));
                // Moved files keep their names and contents.
                Assert.Equal(2, Directory.GetFiles(processed).Length);
            }
        }
    }
}
