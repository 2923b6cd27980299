/*
 * Asks a web service whether a newer application installer or data file exists, downloads it into
 * a given folder with resume support, and then either copies the data into place or launches the
 * newest installer. A typical flow is ShouldCheckForUpdates, then CheckForUpdateAvailableAsync,
 * then DownloadUpdate, then UpdateReadyToInstall and InstallUpdate. Local versions come from the
 * running assembly's product version and from the installed primer file. Four-part versions mean
 * an application and three-part versions mean data. A download goes to a .part file that is
 * renamed only once the stream has ended, and IsDownloading is true while a download runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DALRIVIO.Navvie;


namespace PortToPort.Services
{
	static class UpdateService
	{
		private const string PortToPortLatestVersionPage = "PortToPortDesktopLatestApplicationOrDataVersion";
		private const string DownloadPortToPortLatestVersionPage = "DownloadPortToPortDesktopLatestApplicationOrDataVersion";
		/// <summary>
		/// Read once when the class is first used; GetHttpClient turns it into each client's base
		/// address, and both request paths above are relative to it.
		/// </summary>
		private static readonly string BaseAddress = ConfigurationManager.AppSettings["BaseAddress"];

		/// <summary>
		/// Returns the CheckForUpdatesAtStartup value from AppSystemConfig.xml beside the
		/// executable, compared case-insensitively ("True" gives true). It returns null when the
		/// file or key is missing, the value is something else such as "yes", or reading throws.
		/// </summary>
		public static bool? ReadCheckForUpdatesAtStartupValue()
        {
            try
            {
                KeyValueConfigurationElement settingElement = null;
                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppSystemConfig.xml")))
                {
                                    
                    System.Configuration.Configuration provisioningConfig = 
                                    ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                                                        { ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppSystemConfig.xml") }, 
                                                          ConfigurationUserLevel.None);
                    settingElement = provisioningConfig.AppSettings.Settings["CheckForUpdatesAtStartup"];
                }

                if (settingElement?.Value != null)
                {            
                    switch (settingElement.Value.ToLower())
                    {
                        case "false":
                            return false;
                        case "true":
                            return true;
                    }
                }                
            }
            catch { }

            return null;
        }

        internal static bool IsDownloading { get; private set; }

		public static bool ShouldCheckForUpdates()
        {
            var forceUpdateCheck = ReadCheckForUpdatesAtStartupValue();
            // A true or false in the system file overrides the user's stored preference; only a
            // null falls back to AppDefaults.
            return forceUpdateCheck ?? AppDefaultsService.AppDefaults.ApplicationOptionsDefaults.CheckForUpdatesAtStartup;
        }

		/// <summary>
		/// Holds the file name and version of an installer or partial installer in the update
		/// folder. The constructor throws for a name that matches the wildcard in Files but not the
		/// digit regex, for example PortToPort_a_b_c_d.exe.
		/// </summary>
		private class SoftwareUpdateFile
		{
            private SoftwareUpdateFile(string path, bool getPartialDownloads = false)
            {
                FileName = System.IO.Path.GetFileName(path);
                // Groups 1 to 4 hold the version numbers, so PortToPort_5_3_5_0.exe gives version
                // 5.3.5.0.
                Match match = getPartialDownloads ? Regex.Match(FileName, @"PortToPort_([0-9]{1,3})_([0-9]{1,3})_([0-9]{1,3})_([0-9]{1,3}).exe.part")
                                                  : Regex.Match(FileName, @"PortToPort_([0-9]{1,3})_([0-9]{1,3})_([0-9]{1,3})_([0-9]{1,3}).exe");
               
                if (match.Success)
                {
                    var elements = new int[4];
                    for (var i = 0; i < 4; i++)
                    {
                        if (!int.TryParse(match.Groups[i + 1].Value, out var element))
                            throw new Exception(@"Unable to apply software update");

                        elements[i] = element;
                    }

                    Version = new Version(elements[0], elements[1], elements[2], elements[3]);
                }
                else
                    throw new Exception(@"Unable to apply software update");
            }

			/// <summary>
			/// The Select is lazy, so a badly named file throws only when the result is enumerated,
			/// inside whichever caller sorts or loops over it.
			/// </summary>
			public static IEnumerable<SoftwareUpdateFile> Files(string directory, bool getPartialDownloads = false) =>
				!getPartialDownloads ? Directory.GetFiles(directory, @"PortToPort_*_*_*_*.exe").Select(f => new SoftwareUpdateFile(f))
									 : Directory.GetFiles(directory, @"PortToPort_*_*_*_*.exe.part").Select(f => new SoftwareUpdateFile(f, true));

			public Version Version { get; }
			public string FileName { get; }
		}

		/// <summary>
		/// LatestVersion is parsed from the downloaded file name, and Type is chosen by its
		/// extension.
		/// </summary>
		internal class UpdateInfo
        {
            public Version LatestVersion;
            public UpdateType Type;
        }

        /// <summary>
        /// Invalid means the check could not finish: no network, a failed request, an unparsable
        /// reply, or an error reading a local version.
        /// </summary>
        internal enum UpdateState
        {
            Available,
            NotAvailable,
            Invalid
        }

        internal enum UpdateType
        {
            Application,
            Data,
        }

		internal static async Task<UpdateState> CheckForUpdateAvailableAsync(string updateFileDir)
		{
			try
			{
				// Cleanup failures are swallowed so the update check still goes ahead.
				try // Ensure delete unwanted updates is called
				{
					DeleteUnwantedDownloads(updateFileDir); // Completed or incomplete downloads
				}
				catch (Exception)
				{
					// ignored
				}

				// With no network interface up, no request is made.
				if (!NetworkInterface.GetIsNetworkAvailable())
					return UpdateState.Invalid;

                try
                {
                    Version currentApplicationVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                    // This throws when the primer file is missing, and the inner catch turns that
                    // into Invalid.
                    Version currentDataVersion = GetCurrentDataVersion();
                                      
                    using HttpClient httpClient = GetHttpClient();
					string requestString = $"{PortToPortLatestVersionPage}?currentApplicationVersion={currentApplicationVersion}&currentDataVersion={currentDataVersion}";
					string latestVersionNumString = (await httpClient.GetStringAsync(requestString)).Replace("\"", "");

					Version latestVersionNum = new Version(latestVersionNumString);
					if (IsLatestVersionNumForApplicationVersion(latestVersionNum))
						return currentApplicationVersion.CompareTo(latestVersionNum) < 0 ? UpdateState.Available : UpdateState.NotAvailable;
					else
						return currentDataVersion.CompareTo(latestVersionNum) < 0 ? UpdateState.Available : UpdateState.NotAvailable;
				}
				catch (Exception)
				{
					return UpdateState.Invalid;
				}

			}
			catch (Exception) // Code to deal with changed html (and so unable to check)
			{
				return UpdateState.Invalid;
			}
		}

		/// <summary>
		/// only check is we need to update the application if the version actually has 4 numbers (3 numbers would just be data only version number)
		/// </summary>
		/// <param name="ver"></param>
		/// <returns></returns>
		private static bool IsLatestVersionNumForApplicationVersion(Version ver)
		{
            // A Version parsed from three parts has Revision -1, e.g. new Version("4.6.4").
            if (ver.Revision == -1)
				return false;

			return true;
		}

        /// <summary>
        /// Exceptions, including cancellation, reach the caller; the finally only resets
        /// IsDownloading. The result describes the file the server named, whether it was fetched
        /// now or already present.
        /// </summary>
        internal static async Task<UpdateInfo> DownloadUpdate(string updateFileDir, IProgress<double> progress, CancellationToken cancellationToken)
        {
            try
            {
                Version currentApplicationVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                Version currentDataVersion = GetCurrentDataVersion();
                string requestString = $"{DownloadPortToPortLatestVersionPage}?currentApplicationVersion={currentApplicationVersion}&currentDataVersion={currentDataVersion}";

                using HttpClient httpClient = GetHttpClient();
                // ResponseHeadersRead returns as soon as the headers arrive, so the file name is
                // known before any body bytes are read.
                HttpResponseMessage response = await httpClient.GetAsync(requestString, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                // GetFileName strips any folder part of the server-supplied name, keeping the
                // target inside updateFileDir; empty, "." and ".." names are rejected.
                string latestVersionFileName = Path.GetFileName(response.Content.Headers.ContentDisposition?.FileName ?? string.Empty);
                if (string.IsNullOrWhiteSpace(latestVersionFileName) || latestVersionFileName == "." || latestVersionFileName == "..")
                    throw new InvalidDataException(@"Unable to determine update file name");
                string path = Path.Combine(updateFileDir, latestVersionFileName);

                // A complete file from an earlier run is reused without downloading again, and a
                // data file is copied into place again.
                if (File.Exists(path))
                {
                    response.Dispose();
                    if (GetDownloadUpdateType(path) == UpdateType.Data)
                        UpdateData(path);

                    // Do not delete, should be designed to auto delete after last app update
                    return new UpdateInfo
                    {
                        Type = GetDownloadUpdateType(path),
                        LatestVersion = GetUpdateFileVersion(latestVersionFileName)
                    };
                }

                // This is intentional so if the not fully complete download is a corrupted it cannot be installed
                // we cannot determine if file is fully downloaded so download to a .part file until HTTP established that its fully downloaded
                string partPath = path + @".part";
                FileStream saveFileStream;
                // A leftover .part file is resumed by asking for bytes from its current length
                // onwards, e.g. a 1,000,000-byte part sends Range bytes=1000000-.
                if (File.Exists(partPath))
                { 
                    // Send a request to resume downloading from where the partial download ended
                    httpClient.DefaultRequestHeaders.Range = new RangeHeaderValue(new FileInfo(partPath).Length, null);
                    response.Dispose();
                    response = await httpClient.GetAsync(requestString, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // A server that ignores the range sends the whole file (200), which then starts the part afresh.
                    saveFileStream = new FileStream(partPath, response.StatusCode == System.Net.HttpStatusCode.OK ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 8192, true);
                }
                else
                    saveFileStream = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // This is set only after the target stream has opened; the finally block clears it
                // whether the download succeeds, fails or is cancelled.
                IsDownloading = true;
                using (saveFileStream)
                    await DownloadFileAsync(response.Content, saveFileStream, progress, cancellationToken);

                // The rename happens only after the whole body has been written, so a cancelled or
                // failed download leaves just the .part file, ready to resume.
                if(!File.Exists(path))
					File.Move(partPath, path);
               
                // A downloaded data file replaces the installed primer straight away; an
                // application file waits for InstallUpdate.
                if (GetDownloadUpdateType(path) == UpdateType.Data)
                    UpdateData(path);

                // Do not delete, should be designed to auto delete after last app update
                return new UpdateInfo
                {
                    Type = GetDownloadUpdateType(path),
                    LatestVersion = GetUpdateFileVersion(latestVersionFileName)
                };
            }
            finally
            {
                IsDownloading = false;
            }
        }

        /// <summary>
        /// Only the .bin extension marks data; every other name counts as an application.
        /// </summary>
        private static UpdateType GetDownloadUpdateType(string fileName) => fileName.EndsWith(".bin") ? UpdateType.Data : UpdateType.Application;

		// Expects updateFile name in format {App}_##_##_##_##.xxx or {App}_##_##_##.xxx
		// Applications will be 'PortToPort_5_3_5_0.exe' data will be 'primer_4_6_4.bin'
		// Applications will have four version numbers whereas data will have three version numbers
        private static Version GetUpdateFileVersion(string updateFileName)
        {
            // Parts are taken from the text before the first dot, skipping the name prefix:
            // primer_4_6_4.bin gives 4.6.4 and PortToPort_5_3_5_0.exe gives 5.3.5.0.
            string[] versionParts = updateFileName.Split('.')[0].Split('_');
            if (updateFileName.EndsWith(".bin"))
                return new Version(int.Parse(versionParts[1]), int.Parse(versionParts[2]), int.Parse(versionParts[3]));

            return new Version(int.Parse(versionParts[1]), int.Parse(versionParts[2]), int.Parse(versionParts[3]), int.Parse(versionParts[4]));
        }

        private static Version GetCurrentDataVersion()
        {
            // The primer file lives under the shared application-data folder, the same path that
            // UpdateData overwrites.
            var appDataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            const string primerFile = @"CalmeNix\PortToPort\primer.bin";
            using (var primerStream = new FileStream(Path.Combine(appDataFilePath, primerFile), FileMode.Open, FileAccess.Read))
            {
                // DataVersion is split on dots and its first three parts are used, e.g. "4.6.4"
                // gives 4.6.4; more parts are ignored.
                var versionParts = new Engine(primerStream).DataVersion.Split('.');
                return new Version(int.Parse(versionParts[0]), int.Parse(versionParts[1]), int.Parse(versionParts[2]));
            }
        }

        /// <summary>
        /// This is true only when the highest-versioned installer in the folder is newer than the
        /// running assembly; data files never count.
        /// </summary>
        internal static bool UpdateReadyToInstall(string updateFileDir)
        {
            var latestUpdateFileInstaller = SoftwareUpdateFile.Files(updateFileDir).OrderByDescending(u => u.Version).FirstOrDefault();
            var currentVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
            
            return (latestUpdateFileInstaller != null) && (latestUpdateFileInstaller.Version > currentVersion);
        }

		internal static void InstallUpdate(string updateFileDir)
		{
			// This picks the highest-versioned installer without comparing it with the running
			// version, and starts it without waiting for it to finish.
			var latestUpdateFileInstaller = SoftwareUpdateFile.Files(updateFileDir).OrderByDescending(u => u.Version).FirstOrDefault();
			if (latestUpdateFileInstaller == null)
				return;

            Process p = new Process { StartInfo = { FileName = Path.Combine(updateFileDir, latestUpdateFileInstaller.FileName) } };
			p.Start();
		}

		/// <summary>
		/// Copies the body in 4096-byte chunks and reports a percentage only when Content-Length is
		/// known and a progress sink was given. On a resumed download, the length is that of the
		/// remaining range, so the percentage covers only this request.
		/// </summary>
		private static async Task DownloadFileAsync(HttpContent content, FileStream saveFileStream, IProgress<double> progress, CancellationToken token)
		{
			long totalBytes = content.Headers.ContentLength ?? -1L;

			bool canReportProgress = totalBytes != -1L && progress != null;

			using (Stream stream = await content.ReadAsStreamAsync())
			{
				long totalDownloadedBytes = 0L;
				byte[] buffer = new byte[4096];
				bool downloading = true;
				while (downloading)
				{
					// Cancellation is checked before every chunk as well as being passed to the
					// read and write.
					token.ThrowIfCancellationRequested();
					int numBytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token);

					// A zero-byte read marks the end of the body.
					if (numBytesRead == 0)
					{
						downloading = false;
						continue;
					}

					await saveFileStream.WriteAsync(buffer, 0, numBytesRead, token);

					totalDownloadedBytes += numBytesRead;

					if (!canReportProgress)
						continue;

					// For example, 2,048 bytes of 8,192 reports 25.
					progress.Report((totalDownloadedBytes * 1d) / (totalBytes * 1d) * 100);
				}
			}
		}

        #region Update Data

        /// <summary>
        /// Overwrites the installed primer.bin with the downloaded file; a later
        /// GetCurrentDataVersion then reads the new version.
        /// </summary>
        private static void UpdateData(string newPrimerFilePath)
        {
            var appDataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            const string primerFile = @"CalmeNix\PortToPort\primer.bin";

            string tempPrimerFilePath = Path.Combine(appDataFilePath, primerFile);

            File.Copy(newPrimerFilePath, tempPrimerFilePath, true);
        }

		#endregion

		#region Delete Unwanted Downloads

		private static void DeleteUnwantedDownloads(string updateFileDir)
		{
			var olderPartialDownloads = SoftwareUpdateFile.Files(updateFileDir, true).OrderByDescending(u => u.Version).Skip(1);

			foreach (var f in olderPartialDownloads)
				File.Delete(Path.Combine(updateFileDir, f.FileName));
            
			var olderDownloads = SoftwareUpdateFile.Files(updateFileDir).OrderByDescending(u => u.Version).Skip(1);
			foreach (var f in olderDownloads)
				File.Delete(Path.Combine(updateFileDir, f.FileName));
		}

		#endregion

		#region HTTP
		/// <summary>
		/// Each call builds a new client with a 30-second timeout; callers own it and dispose it
		/// with using.
		/// </summary>
		private static HttpClient GetHttpClient() => new HttpClient { BaseAddress = new Uri(BaseAddress), Timeout = TimeSpan.FromSeconds(30) };
		#endregion

	}
}
