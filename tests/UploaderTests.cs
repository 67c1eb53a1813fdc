/*
 * Tests run the uploader against a local Azure Blob Storage emulator over HTTPS, each on a copy of
 * the sample hand histories in a unique temporary folder. Token builds a JWT whose claims pass the
 * emulator's checks; Options and Container use it to address either a newly created container or
 * one that does not exist. Expected computes, before any upload, the blob name and text that each
 * file should end up with, and Blobs reads a container back into the same shape, so the two
 * dictionaries can be compared directly. Dispose deletes the folder only if an upload has not
 * already done so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using CommonLibStandard;
using PokerShowdown_Uploader;
using Xunit;

namespace PokerShowdown.Tests
{
    /// <summary>
    /// Uploads to Azurite (started by tests/azurite.sh) on https://127.0.0.1:10000, with a bearer
    /// token its basic OAuth accepts. Each test gets a folder of the test hand histories.
    /// </summary>
    public class UploaderTests : IDisposable
    {
        /// <summary>
        /// devstoreaccount1 is the emulator's default account.
        /// </summary>
        private const string Account = "https://127.0.0.1:10000/devstoreaccount1/";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ps-upload-" + Guid.NewGuid().ToString("N"));
        private readonly Uploader _uploader = new Uploader(new CommonLibLogger());

        public UploaderTests()
        {
            TestDatabase.CopyTestData(_folder, "hands");
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>
        /// An unsigned token with the issuer, audience and lifetime Azurite checks.
        /// </summary>
        private static TokenProvider Token()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // JWT parts are base64url without padding: '+' and '/' become '-' and '_', and
            // trailing '=' is dropped.
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // iat and nbf lie 60 seconds in the past to allow for clock differences; exp is one
            // hour ahead, the same expiry given to the TokenProvider.
            string jwt = Part("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." +
                Part($"{{\"aud\":\"https://storage.azure.com\",\"iss\":\"https://sts.windows.net/00000000-0000-0000-0000-000000000000/\",\"iat\":{now - 60},\"nbf\":{now - 60},\"exp\":{now + 3600}}}") + ".c2ln";
            return new TokenProvider(jwt, DateTimeOffset.UtcNow.AddHours(1));
        }

        private static UploadOptions Options(string container) =>
            new UploadOptions { ContainerUrl = Account + container, Credential = Token() };

        /// <summary>A new container, as a deployment's container already exists.</summary>
        private static BlobContainerClient Container()
        {
            // "c" plus the 32 lowercase hex digits of the Guid makes a 33-character name, within
            // the container naming rules.
            var container = new BlobContainerClient(new Uri(Account + "c" + Guid.NewGuid().ToString("N")), Token());
            container.Create();
            return container;
        }

        /// <summary>
        /// Example: a file x.txt whose source is S and hash H is expected as blob "S/x_H.txt", with
        /// the file's text; an empty source gives "UNKNOWNSOURCE/x_H.txt".
        /// </summary>
        private Dictionary<string, string> Expected() => Directory.GetFiles(_folder).ToDictionary(
            f => (Utility.GetFileSource(f) == "" ? "UNKNOWNSOURCE" : Utility.GetFileSource(f)) + "/" + Path.GetFileNameWithoutExtension(f) + "_" + Utility.GetFileHash(f) + ".txt",
            File.ReadAllText);

        /// <summary>
        /// Downloads every blob's content, so the comparison covers content as well as names.
        /// </summary>
        private static Dictionary<string, string> Blobs(BlobContainerClient container) => container.GetBlobs().ToDictionary(
            b => b.Name, b => container.GetBlobClient(b.Name).DownloadContent().Value.Content.ToString());

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task UploadingAFolderPutsEachFileUnderItsSiteWithItsHashAndDeletesTheFolder(bool parallel)
        {
            var container = Container();
            var expected = Expected();
            var options = Options(container.Name);
            options.UseParallelUploads = parallel;
            options.DeleteDirectory = true;

            UploadResults results = await _uploader.UploadDirectoryAsync(_folder, options);

            Assert.Empty(results.exceptions);
            Assert.Equal(3, results.number_files_uploaded);
            Assert.Equal(expected, Blobs(container));
            // DeleteDirectory removes the folder once all three uploads succeed.
            Assert.False(Directory.Exists(_folder));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AMissingContainerRecordsEachFileAndKeepsTheFolder(bool parallel)
        {
            // This container is never created, so every upload fails.
            var options = Options("missing" + Guid.NewGuid().ToString("N"));
            options.UseParallelUploads = parallel;
            options.DeleteDirectory = true;
            UploadResults results = await _uploader.UploadDirectoryAsync(_folder, options);

            Assert.Equal(3, results.exceptions.Count);
            Assert.All(results.exceptions, e => Assert.IsType<FileProcessingException>(e));
            Assert.Equal(0, results.number_files_uploaded);
            // The folder is kept despite DeleteDirectory because the uploads failed.
            Assert.True(Directory.Exists(_folder));
        }

        [Fact]
        public async Task AFileThatCannotBeOpenedIsRecordedAndTheOthersAreUploaded()
        {
            var container = Container();
            UploadResults results;
            // FileShare.None holds the first file exclusively, so the uploader cannot open it; the
            // lock is released when the upload call has returned.
            using (File.Open(Directory.GetFiles(_folder)[0], FileMode.Open, FileAccess.Read, FileShare.None))
                results = await _uploader.UploadDirectoryAsync(_folder, Options(container.Name));

            Assert.IsType<FileProcessingException>(Assert.Single(results.exceptions));
            Assert.Equal(2, results.number_files_uploaded);
            Assert.Equal(2, container.GetBlobs().Count());
        }

        [Fact]
        public async Task AQueuedFolderIsUploadedOnTheTimerFromACopy()
        {
            var container = Container();
            var expected = Expected();

            // QueueUpload only queues the folder; the upload happens on the uploader's timer.
            ViewModel.QueueUpload(_uploader, _folder, Options(container.Name));
            _uploader.AddTimer();
            // Polls at most 100 times, 100 ms apart (about 10 seconds), until the container holds
            // as many blobs as expected.
            for (int i = 0; i < 100 && container.GetBlobs().Count() < expected.Count; i++)
                await Task.Delay(100);

            Assert.Equal(expected, Blobs(container));
            // The watch folder keeps its files, for moving after processing.
            Assert.Equal(3, Directory.GetFiles(_folder).Length);
        }
    }
}
