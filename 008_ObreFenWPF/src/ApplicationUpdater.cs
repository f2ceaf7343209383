/*
 * Checks an update server for a newer release on a background task and, when asked, downloads that
 * release as an archive, writes an embedded updater executable to disk, starts it with the app's
 * path and the archive's path, and closes the main window. Run stores the deserialized server
 * response in CurrentUpdate, clearing it unless its version is newer than the running assembly,
 * and PerformUpdate does nothing until CurrentUpdate is set. Both build their request URLs from
 * GetUpdateUrl, the access key, the current version and the configured release type. Callers learn
 * of progress and outcomes only through the static events, which may be raised off the UI thread.
 */
using ObreFen.Common;
using ObreFen.Telemetry.Core;
using ObreFen.UpdateProvider.Core;
using Newtonsoft.Json;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ObreFen.WPF
{
    public static class ApplicationUpdater
    {
        private const bool DisableWhileDebuggerIsAttached = false;

        /// <summary>
        /// Holds the newer release found by Run, or null when there is none; PerformUpdate reads it
        /// through IsUpdateAvailable.
        /// </summary>
        public static ReleaseResponse CurrentUpdate { get; set; }

        public static event Action<ReleaseResponse> UpdateReceived;

        public static bool IsUpdateAvailable => CurrentUpdate != null;

        public static event Action<float> DownloadFileProgressUpdated;

        public static event Action<IResult> UpdateCompleted;

        private const string UpdateRequestAccessKey = "YOUR_UPDATE_ACCESS_KEY";

        public static readonly string SystemInformationUploadKey = "YOUR_SYSTEM_INFORMATION_UPLOAD_KEY";
        public static readonly string SystemInformationRequestHeaderName = "access-token";

        public static void Run()
        {
            // Run returns at once without waiting for the check, and any exception inside is
            // caught below, so a failed check is silent and simply leaves no update.
            Task.Factory.StartNew(async () => {
            try
            {
                // Removes the updater folder that RunUpdater wrote during an earlier update,
                // before checking again.
                TryDeleteUpdater();

                Version currentVersion = VersionHelper.GetAssemblyVersion();
                if (currentVersion == null)
                {
                    return;
                }

                // When no release type is set, the name of ReleaseType.Main is sent.
                string releaseType = SettingsModel.Instance.UpdateToReleaseType ?? ReleaseType.Main.ToString();

                string result;
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    string requestUri = $"{GetUpdateUrl()}update/check?token={UpdateRequestAccessKey}&version={currentVersion}&releaseType={releaseType}";
                    using (HttpResponseMessage response = await httpClient.GetAsync(requestUri))
                        result = await response.Content.ReadAsStringAsync();
                }
                // A body of "null" deserializes to null, which counts as no update.
                CurrentUpdate = JsonConvert.DeserializeObject<ReleaseResponse>(result);
                if (IsUpdateAvailable == false)
                    return;

                if (currentVersion >= CurrentUpdate.Version)
                {
                    CurrentUpdate = null;
                    return;
                }

                UpdateReceived?.Invoke(CurrentUpdate);
            }
            catch (Exception)
            {
                // ignored
            }
        });
        }

        private static void TryDeleteUpdater()
        {
            string updaterFolder = PathManager.GetObrefenUpdateDirectory(false);
            if (Directory.Exists(updaterFolder))
            {
                string updaterPath = Path.Combine(updaterFolder, "ObreFen.Updater.exe");
                if (File.Exists(updaterPath))
                    File.Delete(updaterPath);

                // The recursive delete removes whatever else remains in the folder.
                Directory.Delete(updaterFolder, true);
            }
        }

        public static void PerformUpdate(CancellationToken cancellationToken)
        {
            // Requires Run to have found a newer release first.
            if (!IsUpdateAvailable)
                return;

            Version currentVersion = VersionHelper.GetAssemblyVersion();
            if (currentVersion == null)
            {
                return;
            }

            Task.Factory.StartNew(async () => {
                try
                {
            Progress<float> progress = new Progress<float>(p => {
                DownloadFileProgressUpdated?.Invoke(p);
            });

            // Any archive left from an earlier attempt is deleted before downloading.
            string filePath = Path.Combine(PathManager.GetObrefenUpdateDirectory(true), "_temp.zip");

            if (File.Exists(filePath))
                File.Delete(filePath);

            var releaseType = SettingsModel.Instance.UpdateToReleaseType ?? ReleaseType.Main.ToString();

            var updateUrl = GetUpdateUrl();

            // The request sends the running version, not the version of CurrentUpdate.
            DownloadFileResult result = await
                HttpClientExtensions.DownloadFileAsync(filePath, $"{updateUrl}update/get?token={UpdateRequestAccessKey}&version={currentVersion}&releaseType={releaseType}", progress, cancellationToken);

            if (result.Ok == false)
            {
                // Pushing progress to 100 marks the download as finished before the failure
                // message is reported.
                DownloadFileProgressUpdated?.Invoke(100);
                UpdateCompleted?.Invoke(Result.GenerateFail(result.Message));
                return;
            }

            // If cancelled after the download, neither an event is raised nor the updater started.
            if (cancellationToken.IsCancellationRequested)
                return;

            // Success is reported before the updater starts; after a one-second pause RunUpdater
            // closes the window.
            UpdateCompleted?.Invoke(Result.GenerateSuccess());

            if (cancellationToken.IsCancellationRequested)
                return;

            Thread.Sleep(1000);

            RunUpdater(filePath);
        }
                catch (Exception ex)
                {
                    // Exceptions from any step, including RunUpdater, are reported as a failure
                    // with progress set to 100.
                    DownloadFileProgressUpdated?.Invoke(100);
                    UpdateCompleted?.Invoke(Result.GenerateFail("Update failed: " + ex.Message));
                }
            });
        }

        private static string GetUpdateUrl()
        {
            // The returned URL is joined directly with "update/...", so it must end with a slash.
            if (SettingsModel.Instance.AutoSelectUpdateServer)
                return WebPathManager.GetBaseUpdateUrl();

            return SettingsModel.Instance.UpdateServerUrl;
        }

        private static void RunUpdater(string releaseFilePath)
        {
            // Without the embedded updater the method returns and the app stays open.
            byte[] res = ResourceHelper.GetEmbeddedResource("ObreFen.WPF.Resources.ObreFen.Updater.exe");
            if (res == null)
                return;
            string updaterFilePath = Path.Combine(PathManager.GetObrefenUpdateDirectory(true), "ObreFen.Updater.exe");
            string currentAppFilePath = Assembly.GetEntryAssembly().Location;
            File.WriteAllBytes(updaterFilePath, res);
            // The app path and the archive path are each quoted so paths with spaces reach the
            // updater as single arguments.
            Process.Start(new ProcessStartInfo(updaterFilePath, $"\"{currentAppFilePath}\" \"{releaseFilePath}\"")
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardInput = true,
                RedirectStandardOutput = false,
                CreateNoWindow = true
            });
            // The updater waits for the app to end: it closes as the window's close button does.
            Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.Close());
        }
    }
}
