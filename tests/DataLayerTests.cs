/*
 * Integration tests drive the repository against a fresh TestDatabase made for each test and
 * released in Dispose. Each test writes through one repository from the IContextFactory and reads
 * back through another, so the assertions see what was stored rather than objects still held in
 * memory. NewGame supplies a complete game graph with one showdown player game per name. The tests
 * cover saving and reading that graph, insert-or-update, raw SQL calls, bulk loading, deleting,
 * and the filters and paging of the showdown display.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace PokerShowdown.Tests
{
    public class DataLayerTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// Every call yields a new repository, which the caller disposes with using.
        /// </summary>
        private IShowdownRepository Repository() => _db.Services.GetRequiredService<IContextFactory>().Create();

        private static Game NewGame(long id, string site, DateTime when, params string[] players)
        {
            // Key, level, buy-in and hand-history keys are all filled in, so the graph can be
            // saved as it is. The game key is the site followed by the id, as in PS1.
            var game = new Game(new HandHistory()) { GameId = id, SiteKey = site, Site = new Site(site), TimestampDt = when, TimestampStr = when.ToString("yyyy/MM/dd HH:mm:ss"), GameType = "SixMax" };
            game.Key = site + id;
            game.Level = new Level { Key = "0.02/0.01", Description = "0.02/0.01", BB = 0.02f, SB = 0.01f };
            game.LevelKey = game.Level.Key;
            game.BuyIn = new BuyIn { Key = "Unknown", Description = "Unknown" };
            game.BuyInKey = game.BuyIn.Key;
            game.NumberAtShowdown = players.Length;
            game.HandHistory.Key = game.Key;
            game.HandHistory.GameKey = game.Key;
            game.HandHistory.Hh = "hand " + id;
            game.HandHistory.FileName = "f.txt";
            foreach (string name in players)
            {
                // Every player shows Ah As at showdown, so no player game is excluded for missing
                // cards, and NumberAtShowdown equals the number of names.
                var pg = new PlayerGame(game, new Player(name, site) { Site = game.Site }) { IsShowdown = true, HoleCards = "Ah As", SiteKey = site, GameType = game.GameType };
                game.PlayerGames.Add(pg);
            }
            return game;
        }

        [Fact]
        public void GameWithPlayerGamesRoundsAndHandHistoryIsSavedAndReadBack()
        {
            var game = NewGame(1, "PS", new DateTime(2025, 8, 12, 14, 30, 0), "alice", "bob");
            using (var repo = Repository())
            {
                repo.Add(game);
                repo.SaveChanges();
            }
            using (var repo = Repository())
            {
                var stored = repo.GamesNoTracking.Include(g => g.PlayerGames.Select(pg => pg.PlayerRounds)).Include(g => g.Level).Single();
                Assert.Equal("PS1", stored.Key);
                Assert.Equal(new DateTime(2025, 8, 12, 14, 30, 0), stored.TimestampDt);
                Assert.Equal(2, stored.PlayerGames.Count);
                // NewGame adds no rounds, yet each stored player game reads back with four.
                Assert.All(stored.PlayerGames, pg => Assert.Equal(4, pg.PlayerRounds.Count));
                Assert.Equal("hand 1", repo.HandHistoriesNoTracking.Single(h => h.GameKey == "PS1").Hh);
                Assert.Equal(0.02f, stored.Level.BB);
                // Player keys are the name followed by the site key.
                Assert.Equal(new[] { "alicePS", "bobPS" }, repo.PlayersNoTracking.Select(p => p.Key).OrderBy(k => k).ToArray());
            }
        }
    
        [Fact]
        public void AddOrUpdateInsertsThenUpdates()
        {
            using (var repo = Repository())
            {
                repo.AddOrUpdate(new List<Site> { new Site("PS") });
                repo.SaveChanges();
            }
            using (var repo = Repository())
            {
                // A second site with the same key updates the stored row; Single below would throw
                // if it had been added as a second row.
                repo.AddOrUpdate(new List<Site> { new Site("PS") { Name = "Stars" } });
                repo.SaveChanges();
            }
            using (var repo = Repository())
            {
                Assert.Equal("Stars", repo.SitesNoTracking.Single().Name);
            }
        }

        [Fact]
        public void SqlCountNonQueryBulkLoadAndDeleteData()
        {
            using (var repo = Repository())
            {
                repo.Add(NewGame(1, "PS", new DateTime(2025, 8, 12), "alice", "bob"));
                repo.SaveChanges();

                // number_updates carries the scalar result for the count and the affected-row
                // count for the update. The update changes no value yet still counts both players.
                Assert.Equal(2, repo.ExecuteScalarSQL("select count(*) from players", repo.ConnectionString).number_updates);
                Assert.Equal(2, repo.ExecuteNonQuerySQL("update players set PlayerName = PlayerName", repo.ConnectionString).number_updates);

                var odds = new List<OddsLookup> { new OddsLookup { Key = "Ah As Kh Kd", ex_wp_p1 = 81.7, ex_eq_p1 = 82, ex_wp_p2 = 17.8, ex_eq_p2 = 18 } };
                // One odds row in gives one update, and the row is readable at once through the
                // same repository.
                Assert.Equal(1, repo.BulkLoad(odds, repo.ConnectionString).number_updates);
                Assert.Equal(82, repo.OddsLookupsNoTracking.Single(o => o.Key == "Ah As Kh Kd").ex_eq_p1);

                repo.DeleteData();
                Assert.Equal(0, repo.GamesNoTracking.Count());
                Assert.Equal(0, repo.PlayersNoTracking.Count());
            }
        }

        [Fact]
        public void ShowdownDisplayFilters()
        {
            using (var repo = Repository())
            {
                var first = NewGame(1, "PS", new DateTime(2025, 8, 12, 10, 0, 0), "alice", "bob");
                var second = NewGame(2, "PS", new DateTime(2025, 9, 1, 10, 0, 0), "alice", "carol");
                // carol's player game in the second game is marked excluded, so the default
                // display drops it: of 4 player games, 3 are shown.
                second.PlayerGames[1].Exclude = 1;
                foreach (var game in new[] { first, second })
                {
                    // The games share one Site, Level and BuyIn object, and alice shares one
                    // Player, so the save sees each key only once.
                    game.Site = first.Site;
                    game.Level = first.Level;
                    game.BuyIn = first.BuyIn;
                    foreach (var pg in game.PlayerGames) pg.Player.Site = first.Site;
                }
                second.PlayerGames[0].Player = first.PlayerGames[0].Player;
                repo.Add(first);
                repo.Add(second);
                repo.SaveChanges();
            }
            using (var repo = Repository())
            {
                var all = new FilterAndOptions();
                Assert.Equal(3, repo.GetShowdownDisplayQuery(all).Count());
                Assert.Equal(3, repo.GetShowdownDisplayCount(all));
                Assert.Equal(4, repo.GetShowdownDisplayQuery(new FilterAndOptions { ShowExcluded = true }).Count());
                Assert.Equal(4, repo.GetShowdownDisplayQuery(new FilterAndOptions { ShowAllGames = true }).Count());
                Assert.Equal(4, repo.GetShowdownDisplayCount(new FilterAndOptions { ShowAllGames = true }));
                // Names come back in the order carol, bob, alice.
                Assert.Equal(new[] { "carol", "bob", "alice" }, repo.GetPlayerNames(false).ToArray());
                Assert.Equal(0, repo.GetShowdownDisplayCount(new FilterAndOptions { SelectedSiteKey = "FTP" }));

                var alice = new FilterAndOptions { SelectedPlayerKeys = new List<string> { "alicePS" } };
                Assert.Equal(2, repo.GetShowdownDisplayCount(alice));
                // With Per_Month and a September timestamp, only alice's September game remains.
                alice.SelectedMode = "Per_Month";
                alice.Timestamp = new DateTime(2025, 9, 1);
                Assert.Equal("PS2", repo.GetShowdownDisplayQuery(alice).Single().GameKey);
                Assert.Equal(1, repo.GetShowdownDisplayCount(alice));

                var page = new PagingInfo { CurrentPage = 2, ItemsPerPage = 2 };
                // Page 2 at two per page, over the three shown rows, leaves one row.
                Assert.Single(repo.GetShowdownDisplayQuery(new FilterAndOptions(), page).ToList());
            }
        }
    }
}
