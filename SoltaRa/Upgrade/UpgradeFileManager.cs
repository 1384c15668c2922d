/*
 * Fetches version data from the update server of the configured env. It decides whether the device
 * firmware or the app needs an update, and downloads the chosen file into a temp folder. A check
 * stores the version that needs an upgrade. For firmware, SetUpgradeFirmwareVersion can store it
 * too. The matching Download method later reads that stored version, so the check or set must come
 * first. Checks and downloads run through Task.Run and report every stage to the callback set
 * last, on that worker thread, so a UI receiver must marshal to its own thread. App packages are
 * unzipped after download. InstallAppVersion hands the unzipped folder to FendeVel.
 */
using SoltaRa.Config;
using SoltaRa.Upgrade.Models;
using SoltaRa.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SoltaRa.Upgrade
{
    /// <summary>
    /// filepath holds the downloaded file only with VersionDownloadSuccess and VersionReadyInstall.
    /// Otherwise it is empty.
    /// </summary>
    public delegate void UpgradeFirmwareVersionCallback(UpgradeVersionStatusEnum status, UpgradeFirmwareVersionItem? data, int progress, string filepath);
    /// <summary>
    /// sourceVersionDirectory is filled once unzipping has begun to run. sourceVersionFilePath is
    /// filled from VersionDownloadSuccess on.
    /// </summary>
    public delegate void UpgradeAppVersionCallback(UpgradeVersionStatusEnum status, UpgradeAppVersionItem data, int progress, string sourceVersionDirectory, string sourceVersionFilePath);

    /// <summary>
    /// Checks the update server of the current env for firmware and app versions and downloads them.
    /// Checks and downloads run on worker threads and report through the callback set last.
    /// </summary>
    public class UpgradeFileManager
    {
        private string TAG = "UpgradeFileManager";

        public static UpgradeFileManager Instance { get; } = new UpgradeFileManager();

        /// <summary>
        /// One client is shared by every request of the process.
        /// </summary>
        private static readonly HttpClient sHttpClient = new HttpClient();
        /// <summary>
        /// Downloads and unzipped packages go to a SoltaRa folder under the user's temp path.
        /// </summary>
        private static readonly string DOWNLOAD_DIRECTORY = Path.Combine(Path.GetTempPath(), "SoltaRa");

        /// <summary>
        /// Only the callback set last receives reports. A null callback makes reports do nothing.
        /// </summary>
        private UpgradeFirmwareVersionCallback? mFirmwareVersionCallback;
        private UpgradeAppVersionCallback? mAppVersionCallback;
        /// <summary>
        /// Set by CheckFirmwareVersion when an upgrade is needed, or by SetUpgradeFirmwareVersion.
        /// Read once at the start of each DownloadFirmwareVersion.
        /// </summary>
        private UpgradeFirmwareVersionItem? mUpgradeFirmwareVersion;
        /// <summary>
        /// Replaced only when CheckAppVersion finds a newer version. Until then it is an item with
        /// empty fields.
        /// </summary>
        private UpgradeAppVersionItem mUpgradeAppVersion = new UpgradeAppVersionItem();
        /// <summary>
        /// Replaced by each download, so a cancel reaches only the most recent download of its
        /// kind.
        /// </summary>
        private CancellationTokenSource mFirmwareDownloadCancel = new CancellationTokenSource();
        private CancellationTokenSource mAppDownloadCancel = new CancellationTokenSource();

        private UpgradeFileManager()
        {
        }

        public void SetFirmwareVersionUpgradeCallback(UpgradeFirmwareVersionCallback? callback)
        {
            mFirmwareVersionCallback = callback;
        }

        public void SetAppVersionUpgradeCallback(UpgradeAppVersionCallback? callback)
        {
            mAppVersionCallback = callback;
        }

        private void FirmwareReport(UpgradeVersionStatusEnum status, UpgradeFirmwareVersionItem? data, int progress, string filepath)
        {
            mFirmwareVersionCallback?.Invoke(status, data, progress, filepath);
        }

        private void AppReport(UpgradeVersionStatusEnum status, UpgradeAppVersionItem data, int progress, string sourceVersionDirectory, string sourceVersionFilePath)
        {
            mAppVersionCallback?.Invoke(status, data, progress, sourceVersionDirectory, sourceVersionFilePath);
        }

        /// <summary>
        /// Compares versions part by part as numbers: 1.10.0 is newer than 1.9.0.
        /// </summary>
        private static int CompareVersion(string left, string right)
        {
            // Parts that are not numbers count as 0, so "1.a" equals "1.0".
            int[] l = left.Split('.').Select(part => int.TryParse(part, out int n) ? n : 0).ToArray();
            int[] r = right.Split('.').Select(part => int.TryParse(part, out int n) ? n : 0).ToArray();
            // The shorter version is padded with zeros. "1.10" against "1.9.0" compares 1 with 1,
            // then 10 with 9, and gives 1.
            for (int i = 0; i < Math.Max(l.Length, r.Length); i++)
            {
                int result = (i < l.Length ? l[i] : 0).CompareTo(i < r.Length ? r[i] : 0);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// VersionEqual, VersionLatest (the current version is newer) or VersionNeedUpgrade.
        /// </summary>
        private static UpgradeVersionStatusEnum CheckVersionStatus(string currentVersion, string latestVersion)
        {
            // A positive result means the current version is ahead of the latest one from the
            // server.
            int result = CompareVersion(currentVersion, latestVersion);
            if (result == 0)
            {
                return UpgradeVersionStatusEnum.VersionEqual;
            }
            return result > 0 ? UpgradeVersionStatusEnum.VersionLatest : UpgradeVersionStatusEnum.VersionNeedUpgrade;
        }

        private static string ServerUrl(string relativeUrl)
        {
            // Standard Uri joining applies. Without a trailing slash, the base's last path segment
            // is replaced by relativeUrl.
            return new Uri(new Uri(ConfigManager.Instance.GetServerUrl()), relativeUrl).ToString();
        }

        private static T? GetJson<T>(string relativeUrl)
        {
            // Blocks until the text arrives. Network and JSON errors propagate to the caller. A
            // body of JSON null gives null.
            return JsonSerializer.Deserialize<T>(sHttpClient.GetStringAsync(ServerUrl(relativeUrl)).GetAwaiter().GetResult());
        }

        /// <summary>
        /// The device's firmware versions from the server, newest first, or null when the server has
        /// none or can't be read.
        /// </summary>
        public UpgradeFirmwareVersionListData? GetFirmwareVersionListInfo(string productName, string vid, string pid)
        {
            try
            {
                // The server names each list after the IDs given, joined by an underscore.
                List<UpgradeFirmwareVersionItem>? items = GetJson<List<UpgradeFirmwareVersionItem>>("firmware/" + vid + "_" + pid + ".json");
                if (items == null)
                {
                    return null;
                }
                // b and a are swapped, so the highest version comes first and data[0] is the
                // latest.
                items.Sort((a, b) => CompareVersion(b.VersionName, a.VersionName));
                return new UpgradeFirmwareVersionListData(items);
            }
            catch (Exception e)
            {
                LogUtil.Info(TAG, productName + " firmware list: " + e.Message);
                return null;
            }
        }

        public void CheckFirmwareVersion(string productName, string vid, string pid, string versionName)
        {
            // The list is fetched on the pool thread. That is why the blocking GetJson is
            // acceptable here.
            Task.Run(() =>
            {
                UpgradeFirmwareVersionListData? data = GetFirmwareVersionListInfo(productName, vid, pid);
                if (data == null || data.Count == 0)
                {
                    // Reported both when the list cannot be read and when it is empty.
                    FirmwareReport(UpgradeVersionStatusEnum.None, null, 0, "");
                    return;
                }
                UpgradeFirmwareVersionItem latest = data[0];
                UpgradeVersionStatusEnum status = CheckVersionStatus(versionName, latest.VersionName);
                if (status == UpgradeVersionStatusEnum.VersionNeedUpgrade)
                {
                    // Only a newer server version is stored. Equal or older results keep whatever
                    // was stored before.
                    SetUpgradeFirmwareVersion(latest);
                }
                FirmwareReport(status, latest, 0, "");
            });
        }

        public void SetUpgradeFirmwareVersion(UpgradeFirmwareVersionItem? item)
        {
            mUpgradeFirmwareVersion = item;
        }

        /// <summary>
        /// Downloads the server file at relativeUrl into the download folder and gives its path,
        /// reporting the percent of bytes received.
        /// </summary>
        private static string DownloadFile(string relativeUrl, CancellationToken token, Action<int> progress)
        {
            // ResponseHeadersRead lets the body be streamed to disk instead of being held whole in
            // memory.
            using var request = new HttpRequestMessage(HttpMethod.Get, ServerUrl(relativeUrl));
            using HttpResponseMessage response = sHttpClient.Send(request, HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            // Without a Content-Length header, total is 0 and no progress is reported during the
            // copy.
            long total = response.Content.Headers.ContentLength ?? 0;
            // The file takes the last segment of the URL as its name. File.Create below overwrites
            // an earlier download of the same name.
            string filepath = Path.Combine(DOWNLOAD_DIRECTORY, Path.GetFileName(relativeUrl));
            Directory.CreateDirectory(DOWNLOAD_DIRECTORY);
            using Stream input = response.Content.ReadAsStream(token);
            using FileStream output = File.Create(filepath);
            byte[] buffer = new byte[8192];
            long received = 0;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Checked after each read. Cancelling throws OperationCanceledException, which the
                // download methods report as a cancel.
                token.ThrowIfCancellationRequested();
                output.Write(buffer, 0, read);
                received += read;
                if (total > 0)
                {
                    // received is a long, so the multiplication cannot overflow. 8192 of 200000
                    // bytes gives 4.
                    progress((int)(received * 100 / total));
                }
            }
            return filepath;
        }

        public void DownloadFirmwareVersion()
        {
            // The item and token are taken before the task starts, so a later Set or a new
            // download does not change this run.
            UpgradeFirmwareVersionItem? item = mUpgradeFirmwareVersion;
            var cancel = new CancellationTokenSource();
            mFirmwareDownloadCancel = cancel;
            Task.Run(() =>
            {
                FirmwareReport(UpgradeVersionStatusEnum.VersionDownloadStart, item, 0, "");
                try
                {
                    // A null item throws here, and the general catch reports this as
                    // VersionDownloadFailed.
                    string filepath = DownloadFile(item!.Url, cancel.Token, progress => FirmwareReport(UpgradeVersionStatusEnum.VersionDownloading, item, progress, ""));
                    FirmwareReport(UpgradeVersionStatusEnum.VersionDownloadSuccess, item, 100, filepath);
                    // Success and ready are sent together, both with the downloaded path.
                    FirmwareReport(UpgradeVersionStatusEnum.VersionReadyInstall, item, 100, filepath);
                }
                catch (OperationCanceledException)
                {
                    FirmwareReport(UpgradeVersionStatusEnum.VersionDownloadCancel, item, 0, "");
                }
                catch (Exception e)
                {
                    LogUtil.Info(TAG, "firmware download: " + e.Message);
                    FirmwareReport(UpgradeVersionStatusEnum.VersionDownloadFailed, item, 0, "");
                }
            });
        }

        public void DownloadFirmwareVersionCancel()
        {
            // Cancels only the source of the latest firmware download.
            mFirmwareDownloadCancel.Cancel();
        }

        public void CheckAppVersion()
        {
            Task.Run(() =>
            {
                UpgradeAppVersionItem? item = null;
                try
                {
                    // Both a failed request and a JSON null body leave item null, and both are
                    // reported as None.
                    item = GetJson<UpgradeAppVersionItem>("app/version.json");
                }
                catch (Exception e)
                {
                    LogUtil.Info(TAG, "app version: " + e.Message);
                }
                if (item == null)
                {
                    AppReport(UpgradeVersionStatusEnum.None, new UpgradeAppVersionItem(), 0, "", "");
                    return;
                }
                // Compares against the running app's version from VersionUtils.
                UpgradeVersionStatusEnum status = CheckVersionStatus(VersionUtils.GetAppVersion(), item.VersionName);
                if (status == UpgradeVersionStatusEnum.VersionNeedUpgrade)
                {
                    mUpgradeAppVersion = item;
                }
                AppReport(status, item, 0, "", "");
            });
        }

        /// <summary>
        /// Downloads the package of the version found by CheckAppVersion and unzips it beside it.
        /// </summary>
        public void DownloadAppVersion()
        {
            UpgradeAppVersionItem item = mUpgradeAppVersion;
            var cancel = new CancellationTokenSource();
            mAppDownloadCancel = cancel;
            // The item and token are captured before the task, as with firmware downloads.
            Task.Run(() =>
            {
                AppReport(UpgradeVersionStatusEnum.VersionDownloadStart, item, 0, "", "");
                string filepath;
                try
                {
                    filepath = DownloadFile(item.Url, cancel.Token, progress => AppReport(UpgradeVersionStatusEnum.VersionDownloading, item, progress, "", ""));
                }
                catch (OperationCanceledException)
                {
                    AppReport(UpgradeVersionStatusEnum.VersionDownloadCancel, item, 0, "", "");
                    return;
                }
                catch (Exception e)
                {
                    LogUtil.Info(TAG, "app download: " + e.Message);
                    AppReport(UpgradeVersionStatusEnum.VersionDownloadFailed, item, 0, "", "");
                    return;
                }
                AppReport(UpgradeVersionStatusEnum.VersionDownloadSuccess, item, 100, "", filepath);

                AppReport(UpgradeVersionStatusEnum.VersionUnzipStart, item, 100, "", filepath);
                // The package is unzipped into a folder named after it, so app_2.0.zip goes to
                // app_2.0 beside it.
                string directory = Path.Combine(DOWNLOAD_DIRECTORY, Path.GetFileNameWithoutExtension(filepath));
                try
                {
                    // Overwriting lets a repeated download of the same version be unzipped into
                    // the same folder again.
                    ZipFile.ExtractToDirectory(filepath, directory, true);
                }
                catch (Exception e)
                {
                    LogUtil.Info(TAG, "app unzip: " + e.Message);
                    AppReport(UpgradeVersionStatusEnum.VersionUnzipFailed, item, 100, directory, filepath);
                    return;
                }
                AppReport(UpgradeVersionStatusEnum.VersionUnzipSuccess, item, 100, directory, filepath);
                // Sends both the unzipped folder and the package path, which InstallAppVersion
                // expects.
                AppReport(UpgradeVersionStatusEnum.VersionReadyInstall, item, 100, directory, filepath);
            });
        }

        public void DownloadAppVersionCancel()
        {
            // Cancels only the latest app download. An unzip already running is not stopped.
            mAppDownloadCancel.Cancel();
        }

        /// <summary>
        /// Starts FendeVel, which sits beside the program, to copy the unzipped new version over the
        /// program's folder and start the program again, then ends the program so that its files
        /// can be replaced.
        /// </summary>
        public void InstallAppVersion(string sourceVersionDirectory, string sourceVersionFilePath)
        {
            // BaseDirectory ends with a separator. The trimmed form is passed on as the target
            // folder.
            string programDirectory = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            LogUtil.Info(TAG, "install " + sourceVersionFilePath + " into " + programDirectory);
            // The three arguments, in this order, become FendeVel's source folder, target folder
            // and program to restart.
            Process.Start(Path.Combine(programDirectory, "FendeVel.exe"), new[] { sourceVersionDirectory, programDirectory, Environment.ProcessPath ?? "" });
            // Exits straight after starting FendeVel, without waiting for it.
            Environment.Exit(0);
        }
    }
}
