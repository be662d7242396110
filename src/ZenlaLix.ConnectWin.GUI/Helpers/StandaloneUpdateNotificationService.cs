/*
 * Tells users of non-ClickOnce installs when a newer standalone build is available. Start checks
 * app settings, then queues a background task. After a short delay that task fetches JSON metadata
 * and compares its standalone version with the installed one. It also skips any version the user
 * has already declined. If an update is due, it posts a Yes/No prompt back to the window's
 * dispatcher. Yes opens the download page in the shell. No writes that version to a text file
 * under the settings path, and later checks read that file.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using NLog;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    internal static class StandaloneUpdateNotificationService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// RequestTimeout becomes HttpClient.Timeout. When it expires the GET throws
        /// TaskCanceledException, which is treated as an expected failure.
        /// </summary>
        private static readonly TimeSpan StartupDelay = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Holds at most one version string, so declining a newer version overwrites the older one.
        /// </summary>
        private static string DismissedVersionPath => Path.Combine(SettingsHelper.BaseSettingsPath, "dismissedStandaloneUpdateVersion.txt");

        /// <summary>
        /// Returns at once. Nothing is scheduled unless the app is not ClickOnce-deployed, the
        /// enable flag parses as true and a metadata URL is set.
        /// </summary>
        public static void Start(Window owner)
        {
            if (ApplicationInstallInfo.IsClickOnceDeployed) return;

            if (!IsEnabled()) return;

            var metadataUrl = ConfigurationManager.AppSettings["StandaloneUpdateMetadataUrl"];
            if (string.IsNullOrWhiteSpace(metadataUrl)) return;

            // BeginInvoke runs this after the dispatcher's current work. Task.Run then keeps the
            // delay and the network call off the UI thread.
            owner.Dispatcher.BeginInvoke(new Action(() =>
            {
                _ = Task.Run(async () =>
                {
                    await Task.Delay(StartupDelay).ConfigureAwait(false);
                    await CheckForUpdates(owner, metadataUrl).ConfigureAwait(false);
                });
            }));
        }

        /// <summary>
        /// Runs on a pool thread and never throws. Network, timeout and JSON failures end silently,
        /// and any other exception is logged as a warning.
        /// </summary>
        private static async Task CheckForUpdates(Window owner, string metadataUrl)
        {
            try
            {
                var updateChannel = await GetStandaloneUpdateChannel(metadataUrl).ConfigureAwait(false);

                if (updateChannel == null || string.IsNullOrWhiteSpace(updateChannel.Version)) return;

                var latestVersion = ParseVersion(updateChannel.Version);

                // For example, metadata 2.1.0 against installed 2.0.5 goes on. An equal or older
                // version returns here.
                if (latestVersion == null || latestVersion.CompareTo(ApplicationInstallInfo.CurrentVersion) <= 0) return;
                if (IsDismissed(latestVersion)) return;

                // The metadata's URL wins over the app setting. Whitespace-only values count as
                // missing, and the chosen value is trimmed.
                var downloadUrl = FirstNonEmpty(
                    updateChannel.DownloadUrl,
                    ConfigurationManager.AppSettings["StandaloneInstallerDownloadUrl"]);

                if (string.IsNullOrWhiteSpace(downloadUrl))
                {
                    logger.Warn("Standalone update is available but no download URL is configured.");
                    return;
                }

                // Once the dispatcher is shutting down, a queued prompt could not be shown.
                if (owner.Dispatcher.HasShutdownStarted || owner.Dispatcher.HasShutdownFinished) return;

                // MessageBox needs the UI thread, and after ConfigureAwait(false) this code is on
                // a pool thread.
                owner.Dispatcher.BeginInvoke(new Action(() => ShowUpdatePrompt(owner, latestVersion, downloadUrl, updateChannel.ReleaseNotesUrl)));
            }
            catch (Exception ex)
            {
                if (IsExpectedUpdateCheckFailure(ex)) return;
                logger.Warn(ex, "Could not check for standalone ConnectWin updates.");
            }
        }

        /// <summary>
        /// Returns null when the JSON has no "standalone" object or is itself null. A non-success
        /// HTTP status makes GetStringAsync throw HttpRequestException.
        /// </summary>
        private static async Task<UpdateChannel> GetStandaloneUpdateChannel(string metadataUrl)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = RequestTimeout;
                var json = await client.GetStringAsync(metadataUrl).ConfigureAwait(false);
                var metadata = JsonConvert.DeserializeObject<UpdateMetadata>(json);
                return metadata?.Standalone;
            }
        }

        private static void ShowUpdatePrompt(Window owner, Version latestVersion, string downloadUrl, string releaseNotesUrl)
        {
            var releaseNotes = string.IsNullOrWhiteSpace(releaseNotesUrl)
                ? string.Empty
                : Environment.NewLine + Environment.NewLine + "Release notes: " + releaseNotesUrl;

            var message =
                "A newer version of PATGuard Cloud Connect is available." + Environment.NewLine + Environment.NewLine +
                "Installed version: " + ApplicationInstallInfo.CurrentDisplayVersion + Environment.NewLine +
                "Latest version: " + latestVersion + releaseNotes + Environment.NewLine + Environment.NewLine +
                "You may need administrator rights to install this update." + Environment.NewLine + Environment.NewLine +
                "Open the installer download page?";

            var result = MessageBox.Show(
                owner,
                message,
                "PATGuard Cloud Connect Update",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);

            // Choosing No records the dismissal. Because IsDismissed matches the exact version
            // string, a later release will still prompt.
            if (result == MessageBoxResult.Yes)
            {
                // Only absolute http or https URLs are launched. UseShellExecute hands them to the
                // default browser, and anything else is just logged.
                if (IsWebUrl(downloadUrl))
                {
                    Process.Start(new ProcessStartInfo(downloadUrl) { UseShellExecute = true });
                }
                else
                {
                    logger.Warn("Standalone update download URL is not a web address.");
                }
            }
            else
            {
                Dismiss(latestVersion);
            }
        }

        private static bool IsWebUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static bool IsEnabled()
        {
            // A missing or unparsable setting means disabled. Both "true" and "True" enable the
            // check.
            return bool.TryParse(ConfigurationManager.AppSettings["StandaloneUpdateCheckEnabled"], out var enabled) && enabled;
        }

        /// <summary>
        /// These types cover timeouts, connection or status errors and malformed metadata.
        /// </summary>
        private static bool IsExpectedUpdateCheckFailure(Exception ex)
        {
            return ex is HttpRequestException
                || ex is TaskCanceledException
                || ex is OperationCanceledException
                || ex is JsonException;
        }

        /// <summary>
        /// Compares the trimmed file text with version.ToString(), ignoring case. A read error
        /// counts as not dismissed, so the prompt still appears.
        /// </summary>
        private static bool IsDismissed(Version version)
        {
            try
            {
                return File.Exists(DismissedVersionPath)
                    && string.Equals(File.ReadAllText(DismissedVersionPath).Trim(), version.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Could not read dismissed standalone update version.");
                return false;
            }
        }

        private static void Dismiss(Version version)
        {
            try
            {
                // WriteAllText does not create folders, so the settings directory is made first.
                // If saving fails it is only logged, and the prompt returns on the next launch.
                Directory.CreateDirectory(SettingsHelper.BaseSettingsPath);
                File.WriteAllText(DismissedVersionPath, version.ToString());
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Could not save dismissed standalone update version.");
            }
        }

        /// <summary>
        /// The Version constructor throws on values such as "1" (it needs at least major.minor) or
        /// "v2.0". Such values are logged and return null, which ends the check.
        /// </summary>
        private static Version ParseVersion(string value)
        {
            try
            {
                return string.IsNullOrWhiteSpace(value)
                    ? null
                    : new Version(value.Trim());
            }
            catch
            {
                logger.Warn("Standalone update metadata contains an invalid version: {version}", value);
                return null;
            }
        }

        /// <summary>
        /// Returns the first value that is not blank, trimmed, or null when all are blank.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            }

            return null;
        }

        /// <summary>
        /// Expected JSON: an object whose "standalone" member has version, downloadUrl and
        /// releaseNotesUrl.
        /// </summary>
        private sealed class UpdateMetadata
        {
            [JsonProperty("standalone")]
            public UpdateChannel Standalone { get; set; }
        }

        private sealed class UpdateChannel
        {
            [JsonProperty("version")]
            public string Version { get; set; }

            [JsonProperty("downloadUrl")]
            public string DownloadUrl { get; set; }

            [JsonProperty("releaseNotesUrl")]
            public string ReleaseNotesUrl { get; set; }
        }
    }
}
