using System;
using System.IO;
using CommonLibStandard;
using PokerShowdown;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PokerShowdown.Tests
{
    /// <summary>
    /// A new database in its own temporary DataDirectory, made the way the program makes it, with
    /// the program's services.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "ps-tests-" + Guid.NewGuid().ToString("N"));
        public IServiceProvider Services { get; }

        public TestDatabase()
        {
            Services = ViewModel.CreateServices(Directory, new CommonLibLogger());
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
