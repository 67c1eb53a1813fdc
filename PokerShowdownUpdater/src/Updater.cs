/*
 * Updates an installed program by fetching its application manifest from a download site, parsing
 * it, and downloading every dependency and file it lists into the install folder. PerformUpdate
 * drives the flow: DownloadApplicationManifestAsync returns the parsed manifest or null, then
 * DownloadApplicationFilesAsync walks its entries, checking each target path with
 * ResolveInstallPath and each payload's digest with DownloadVerifiedAsync before writing. Failures
 * are caught, logged and added to the shared Exceptions list rather than thrown, and success means
 * that list is empty. Status text and percentage progress go out through optional callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using log4net;
using Xml2CSharp;
using File = Xml2CSharp.File;

namespace PokerShowdownUpdater
{
	public class Updater
	{
		public const string ProcessName = "PokerShowdown";
		public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Static and shared by every instance, so its base address is fixed by whichever call
		/// first sets it.
		/// </summary>
		private static HttpClient _client { get; set; } = new HttpClient();
		private readonly string S3_URL_PATH = $"latest/{APPLICATION_MANIFEST_FILENAME}";
		/// <summary>
		/// Filled by both download steps and never cleared, so messages accumulate across calls on
		/// the same instance.
		/// </summary>
		private List<string> Exceptions { get; set; } = new List<string>();

		private const string S3_BASE_URL = "https://updates.example";

		/// <summary>
		/// The download site: the UpdateBaseAddress setting of App.config, else the address above.
		/// </summary>
		public static string BaseAddress { get; set; } = System.Configuration.ConfigurationManager.AppSettings["UpdateBaseAddress"] ?? S3_BASE_URL;
		/// <summary>
		/// Path segment placed between BaseAddress and each manifest entry name when file URLs are
		/// built.
		/// </summary>
		private const string S3_DIRECTORY = "latest";
		private const string DEPLOYMENT_MANIFEST_FILENAME = "PokerShowdown.application";
		private const string APPLICATION_MANIFEST_FILENAME = "PokerShowdown.exe.manifest";

		public async Task<bool> PerformUpdate(Action<int> progressCallback, Action<string> textboxCallback)
		{
			var updateSuccessful = false;
			string message = $"Downloading application manifest {APPLICATION_MANIFEST_FILENAME}";
			Log.Info(message);
			textboxCallback?.Invoke(message);
			// A null manifest means fetching or parsing failed and the error is already in
			// Exceptions, so the method returns false.
			var manifest = DownloadApplicationManifestAsync().Result;
			if (manifest != null)
			{
				var installLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// Files go to the folder above the updater, for example
				// C:\Games\PokerShowdown\Updater becomes C:\Games\PokerShowdown.
				installLocation = installLocation.Replace(@"\Updater", string.Empty);
				message = $"Downloading application files to {installLocation}";
				Log.Info(message);
				textboxCallback?.Invoke(message);
				// Must finish before Exceptions is read, since each file's failure is only
				// recorded there.
				DownloadApplicationFilesAsync(manifest, installLocation, progressCallback, textboxCallback).Wait();
				// A file that failed to download or to match its hash leaves the update unsuccessful.
				updateSuccessful = Exceptions.Count == 0;
			}
			return updateSuccessful;
		}

		public async Task<ApplicationManifest> DownloadApplicationManifestAsync()
		{
			ApplicationManifest manifest = null;
			// The client is static and shared: its base address can be set before the first request only.
			if (_client.BaseAddress == null)
				_client.BaseAddress = new Uri(BaseAddress);
			try
			{
				string xmlString = await _client.GetStringAsync(S3_URL_PATH);
				// The text is saved to the temp folder, replacing any earlier copy, and parsed
				// back from that file.
				var xmlPathname = Path.Combine(Path.GetTempPath(), APPLICATION_MANIFEST_FILENAME);
				System.IO.File.WriteAllText(xmlPathname, xmlString);
				XmlSerializer serializer = new XmlSerializer(typeof(ApplicationManifest));
				using (TextReader reader = new StreamReader(xmlPathname))
				{
					manifest = serializer.Deserialize(reader) as ApplicationManifest;
				}
			}
			catch (Exception ex)
			{
				var exception = $"Exception: {ex.Message}, InnerException: {ex.InnerException?.Message}";
				Exceptions.Add(exception);
				Log.Error(exception);
			}
			return manifest;
		}

		public async Task DownloadApplicationFilesAsync(ApplicationManifest manifest, string installLocation, Action<int> progressCallback, Action<string> textboxCallback)
		{
			var totalNumberFiles = manifest.Dependency.Count + manifest.File.Count;
			using (WebClient client = new WebClient())
			{
				int count = 0;
				// Integer division truncates: after 3 of 8 entries the callback gets 37.
				int percentage = (count * 100) / totalNumberFiles;
				foreach (var dependency in manifest.Dependency)
				{
					// Entries without a codebase are not downloaded but still counted below, so
					// progress still ends at 100.
					if (dependency.DependentAssembly != null && !string.IsNullOrEmpty(dependency.DependentAssembly.Codebase))
					{
						var url = BaseAddress + $"/{S3_DIRECTORY}/" + dependency.DependentAssembly.Codebase;
						Uri uri = new Uri(url);
						try
						{
							// Resolved before any folder is created, so a name that leads outside
							// the install folder throws here and nothing is written.
							var pathname = ResolveInstallPath(installLocation, dependency.DependentAssembly.Codebase);
							Directory.CreateDirectory(Path.GetDirectoryName(pathname));
							var message = $"Downloading file {uri}";
							Log.Info(message);
							textboxCallback?.Invoke(message);
							// Each entry has its own catch, so one failure is recorded and the
							// loop moves on to the next entry.
							await DownloadVerifiedAsync(client, uri, pathname, dependency.DependentAssembly.Hash);
						}
						catch (Exception ex)
						{
							var exception = $"Exception: {ex.Message}, InnerException: {ex.InnerException?.Message}";
							Exceptions.Add(exception);
							Log.Error(exception);
							textboxCallback?.Invoke(exception);
						}
					}
					++count;
					percentage = (count * 100) / totalNumberFiles;
					progressCallback?.Invoke(percentage);
				}
				// Same steps as the dependency loop, keyed on the file's name and its own hash.
				foreach (var file in manifest.File)
				{
					if (!string.IsNullOrEmpty(file.Name))
					{
						var url = BaseAddress + $"/{S3_DIRECTORY}/" + file.Name;
						Uri uri = new Uri(url);
						try
						{
							var pathname = ResolveInstallPath(installLocation, file.Name);
							Directory.CreateDirectory(Path.GetDirectoryName(pathname));
							string message = $"Downloading file {uri}";
							Log.Info(message);
							textboxCallback?.Invoke(message);
							await DownloadVerifiedAsync(client, uri, pathname, file.Hash);
						}
						catch (Exception ex)
						{
							var exception = $"Exception: {ex.Message}, InnerException: {ex.InnerException?.Message}";
							Exceptions.Add(exception);
							Log.Error(exception);
							textboxCallback?.Invoke(exception);
						}
					}
					++count;
					percentage = (count * 100) / totalNumberFiles;
					progressCallback?.Invoke(percentage);
				}
			}
		}

		/// <summary>
		/// Writes the file only when its digest matches the application manifest's: SHA-256, or
		/// SHA-1 for a 20-byte digest. A file without a digest is refused.
		/// </summary>
		private static async Task DownloadVerifiedAsync(WebClient client, Uri uri, string pathname, Hash hash)
		{
			// The whole file is held in memory, so on a mismatch the file already on disk is left
			// untouched.
			byte[] data = await client.DownloadDataTaskAsync(uri);
			byte[] expected = Convert.FromBase64String(hash?.DigestValue ?? string.Empty);
			byte[] actual;
			// The digest length picks the algorithm; any length other than 20 or 32 can never
			// match and the file is refused.
			using (HashAlgorithm algorithm = expected.Length == 20 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
			{
				actual = algorithm.ComputeHash(data);
			}
			if (!actual.SequenceEqual(expected))
				throw new InvalidDataException($"{uri} does not match its hash in the application manifest");
			System.IO.File.WriteAllBytes(pathname, data);
		}

		private static string ResolveInstallPath(string installLocation, string relativeName)
		{
			// A trailing separator is added so that C:\Game does not accept C:\Game2\x.dll by
			// prefix.
			var basePath = Path.GetFullPath(installLocation);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			// A rooted name or one with .. segments, such as ..\x.dll, resolves outside the base
			// and fails the check below.
			var fullPath = Path.GetFullPath(Path.Combine(basePath, relativeName));
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException($"Path {relativeName} is outside the install folder {installLocation}");
			}
			return fullPath;
		}
	}
}
