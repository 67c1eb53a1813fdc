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

        private IShowdownRepository Repository() => _db.Services.GetRequiredService<IContextFactory>().Create();

        private static Game NewGame(long id, string site, DateTime when, params string[] players)
        {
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
                Assert.All(stored.PlayerGames, pg => Assert.Equal(4, pg.PlayerRounds.Count));
                Assert.Equal("hand 1", repo.HandHistoriesNoTracking.Single(h => h.GameKey == "PS1").Hh);
                Assert.Equal(0.02f, stored.Level.BB);
                Assert.Equal(new[] { "alicePS", "bobPS" }, repo.PlayersNoTracking.Select(p => p.Key).OrderBy(k => k).ToArray());
            }
        }
    }
}
