/*
 * A local HTTP site stands in for the update server, so the application's updater and the separate
 * updater program can be tested against manifests written by the test. DownloadSite serves the
 * strings in its Files dictionary by path, on a port the system picks. One DownloadSite is shared
 * by all tests of the class through IClassFixture, and each test instance points the static
 * BaseAddress of both updaters at it. Tests overwrite or remove entries in the shared Files, so a
 * test must set every file it relies on; the assembly attribute in TestDatabase keeps tests from
 * running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApplicationManifest = Xml2CSharp.ApplicationManifest;
using Xunit;

namespace PokerShowdown.Tests
{
    /// <summary>
    /// A download site on 127.0.0.1 serving the files in Files by path; it stops with the tests.
    /// </summary>
    public sealed class DownloadSite : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public Dictionary<string, string> Files { get; } = new Dictionary<string, string>();
        public string Address { get; }

        public DownloadSite()
        {
            // Binding to port 0 makes the system choose a free loopback port; the probe is stopped
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end with a slash.
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            // Serve is not awaited; it runs in the background until the listener is closed.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, the pending GetContextAsync throws, and
                // returning here ends the loop.
                try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                // A request for /latest/PokerShowdown.application gives the key
                // "latest/PokerShowdown.application", matching how tests fill Files.
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (Files.TryGetValue(path, out string content))
                {
                    byte[] body = Encoding.UTF8.GetBytes(content);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing the response sends it; an unknown path gets a 404 with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    public class UpdaterTests : IClassFixture<DownloadSite>
    {
        private readonly DownloadSite _site;

        public UpdaterTests(DownloadSite site)
        {
            _site = site;
            // BaseAddress is static, so it is set again for each test instance of the class.
            PokerShowdown.Updater.BaseAddress = site.Address;
            PokerShowdownUpdater.Updater.BaseAddress = site.Address;
        }

        /// <summary>
        /// The manifests use two namespaces: asm.v1 for assembly and assemblyIdentity, asm.v2 for
        /// dependency and file elements.
        /// </summary>
        private const string Asm = "urn:schemas-microsoft-com:asm.v1";
        private const string Asm2 = "urn:schemas-microsoft-com:asm.v2";

        [Fact]
        public async Task UpdateIsAvailableOnlyForANewerVersion()
        {
            string running = typeof(PokerShowdown.Updater).Assembly.GetName().Version.ToString();
            // One newer, one equal and one older version: only the newer one may report an
            // available update.
            foreach (var (version, newer) in new[] { ("99.0.0.0", true), (running, false), ("1.0.0.0", false) })
            {
                // Replaced on each pass, so each UpdateAvailable call reads the manifest with that
                // case's version.
                _site.Files["latest/PokerShowdown.application"] =
                    $"<assembly xmlns=\"{Asm}\"><assemblyIdentity name=\"PokerShowdown.application\" version=\"{version}\" /></assembly>";
                Assert.Equal(newer, await new PokerShowdown.Updater().UpdateAvailable());
            }
        }

        /// <summary>The manifest's hash element of a file with this text.</summary>
        private static string Hash(string text) =>
            "<hash><DigestValue xmlns=\"http://www.w3.org/2000/09/xmldsig#\">" +
            Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text))) + "</DigestValue></hash>";

        [Fact]
        public async Task DownloadWritesEveryListedFileAndRefusesNamesOutsideTheInstallFolder()
        {
            // The manifest lists a dependent assembly by codebase and three files: one in a
            // subfolder, one whose name climbs out with "..", and one whose hash covers text other
            // than what the site serves.
            _site.Files["latest/PokerShowdown.exe.manifest"] =
                $"<assembly xmlns=\"{Asm}\"><dependency xmlns=\"{Asm2}\"><dependentAssembly codebase=\"de/Lib.resources.dll\">{Hash("library")}</dependentAssembly></dependency>" +
                $"<file xmlns=\"{Asm2}\" name=\"data/readme.txt\">{Hash("readme")}</file><file xmlns=\"{Asm2}\" name=\"../outside.txt\">{Hash("outside")}</file>" +
                $"<file xmlns=\"{Asm2}\" name=\"changed.txt\">{Hash("as published")}</file></assembly>";
            _site.Files["latest/de/Lib.resources.dll"] = "library";
            _site.Files["latest/data/readme.txt"] = "readme";
            _site.Files["latest/../outside.txt"] = "outside";
            _site.Files["latest/changed.txt"] = "replaced on the way";

            var updater = new PokerShowdownUpdater.Updater();
            ApplicationManifest manifest = await updater.DownloadApplicationManifestAsync();
            // The install folder sits one level under a unique temporary folder, so a file
            // escaping with ".." would land in that parent, which is checked below and deleted at
            // the end.
            string install = Path.Combine(Path.GetTempPath(), "ps-install-" + Guid.NewGuid().ToString("N"), "app");
            Directory.CreateDirectory(install);
            var progress = new List<int>();
            var messages = new List<string>();
            await updater.DownloadApplicationFilesAsync(manifest, install, progress.Add, messages.Add);

            Assert.Equal("library", File.ReadAllText(Path.Combine(install, "de", "Lib.resources.dll")));
            Assert.Equal("readme", File.ReadAllText(Path.Combine(install, "data", "readme.txt")));
            Assert.False(File.Exists(Path.Combine(install, "..", "outside.txt")));
            Assert.Contains(messages, m => m.Contains("outside the install folder"));
            // A file that does not match its hash in the manifest is not written.
            Assert.False(File.Exists(Path.Combine(install, "changed.txt")));
            Assert.Contains(messages, m => m.Contains("does not match its hash"));
            // The last progress report is 100 even though two files were refused.
            Assert.Equal(100, progress[progress.Count - 1]);
            Directory.Delete(Path.GetDirectoryName(install), true);
        }

        [Fact]
        public async Task AMissingManifestEndsUnsuccessful()
        {
            // Removes the manifest an earlier test may have left in the shared site; Remove does
            // nothing if the entry is absent.
            _site.Files.Remove("latest/PokerShowdown.exe.manifest");
            var messages = new List<string>();
            Assert.False(await new PokerShowdownUpdater.Updater().PerformUpdate(null, messages.Add));

            // A listed file the site does not have leaves the update unsuccessful too.
            _site.Files["latest/PokerShowdown.exe.manifest"] =
                $"<assembly xmlns=\"{Asm}\"><file xmlns=\"{Asm2}\" name=\"missing.txt\">{Hash("missing")}</file></assembly>";
            // missing.txt is not in Files, so the site answers its request with a 404.
            Assert.False(await new PokerShowdownUpdater.Updater().PerformUpdate(null, messages.Add));
        }
    }
}
