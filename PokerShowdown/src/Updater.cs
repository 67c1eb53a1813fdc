using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Xml2CSharp;


namespace PokerShowdown
{
    public class Updater
    {
        private static HttpClient _client { get; set; } = new HttpClient();

        private const string S3_BASE_URL = @"https://downloads.example";

        /// <summary>
        /// The download site: the UpdateBaseAddress setting of App.config, else the address above.
        /// </summary>
        public static string BaseAddress { get; set; } = System.Configuration.ConfigurationManager.AppSettings["UpdateBaseAddress"] ?? S3_BASE_URL;
        private const string S3_DIRECTORY = @"latest";
        private const string DEPLOYMENT_MANIFEST_FILENAME = @"PokerShowdown.application";
        private const string APPLICATION_MANIFEST_FILENAME = @"PokerShowdown.exe.manifest";
        
        /// <summary>
        /// Relative to the base address, for example "latest/PokerShowdown.application".
        /// </summary>
        private readonly string S3_URL_PATH = $@"{S3_DIRECTORY}/{DEPLOYMENT_MANIFEST_FILENAME}";

        public async Task<bool> UpdateAvailable()
        {
            var isNewer = false;
            var deploymentManifest = await DownloadDeploymentManifestAsync();

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            var latestVersion = new Version(deploymentManifest.AssemblyIdentity.Version);
            if (latestVersion > currentVersion)
            {
                isNewer = true;
            }

            return isNewer;
        }

        public async Task<DeploymentManifest> DownloadDeploymentManifestAsync()
        {
            // The client is static and shared, so the base address is set only on the first call.
            if (_client.BaseAddress == null)
            {
                _client.BaseAddress = new Uri(BaseAddress);
            }
            var content = await _client.GetStringAsync(S3_URL_PATH);

            // The file name is fixed, so each download overwrites the previous one.
            var path = Path.Combine(Path.GetTempPath(), DEPLOYMENT_MANIFEST_FILENAME);
            System.IO.File.WriteAllText(path, content); //save to temp file so that we can serialize to disk - this minimizes errors. 
            DeploymentManifest deploymentManifest;
            //Retrieve data from manifest
            var serializer = new XmlSerializer(typeof(DeploymentManifest));
            using (TextReader reader = new StreamReader(path))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                deploymentManifest = serializer.Deserialize(xmlReader) as DeploymentManifest;
            }

            return deploymentManifest;
        }

        /// <summary>
        /// Starts the Updater program, which lives in the Updater folder beside PokerShowdown.exe
        /// and ends this program before it installs the new files.
        /// </summary>
        public void StartUpdate()
        {
            string installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            System.Diagnostics.Process.Start(Path.Combine(installFolder, "Updater", "PokerShowdownUpdater.exe"));
        }
    }
}
