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

        /// <summary>
        /// Copies the files of the named folders under the test data into folder, creating it.
        /// </summary>
        public static void CopyTestData(string folder, params string[] dataFolders)
        {
            System.IO.Directory.CreateDirectory(folder);
            foreach (string data in dataFolders)
                foreach (string file in System.IO.Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", data)))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
