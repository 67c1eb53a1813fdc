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
        private readonly TestDatabase _db = new TestDatabase();
        private readonly string _folder;

        public ProcessingTests()
        {
            _folder = Path.Combine(_db.Directory, "watch");
            Directory.CreateDirectory(_folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "hands")))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
        }

        public void Dispose() => _db.Dispose();

        private Task<ProcessingResults> Process()
        {
            var model = _db.Services.GetRequiredService<IModel>();
            return model.ProcessDirectoryAsync(_folder, new FilterAndOptions(), new ProcessingOptions(), new CumulativeStatsOptions());
        }

        private IShowdownRepository Repository() => _db.Services.GetRequiredService<IContextFactory>().Create();

        [Fact]
        public async Task ProcessingAFolderStoresGamesPlayersAndEquities()
        {
            ProcessingResults results = await Process();
            Assert.Empty(results.Exceptions);
            Assert.Equal(3, results.number_files_processed);
            using (var repo = Repository())
            {
                var games = repo.GamesNoTracking.Include(g => g.PlayerGames.Select(pg => pg.PlayerRounds)).OrderBy(g => g.GameId).ToList();
                Assert.Equal(new long[] { 254000000001, 254000000002, 254000000003 }, games.Select(g => g.GameId).ToArray());
                var hu = games[0].PlayerGames.OrderBy(pg => pg.PlayerKey).ToList();
                Assert.InRange(hu[0].PlayerRounds.Single(r => r.Round == 0).ExEq, 81, 83);
                Assert.InRange(hu[1].PlayerRounds.Single(r => r.Round == 0).ExEq, 17, 19);
            }
        }
    }
}
