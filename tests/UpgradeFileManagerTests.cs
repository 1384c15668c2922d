/*
 * Tests UpgradeFileManager's firmware and app version checks and downloads against the local HTTP
 * server. The manager reports through one callback of each kind, so each test sets it, starts an
 * action, waits for a chosen final status and then clears it so later tests get no stray reports.
 * The firmware tests use the VID and PID of the connected device. The expectations rest on the
 * server's files: Demo versions 1.2.0, 1.1.0 and 1.0.0, and app version 1.1.0.
 */
using Device.Manager;
using SoltaRa.Upgrade;
using SoltaRa.Upgrade.Models;
using SoltaRa.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SoltaRa.Tests;

[Collection("UpdateServer")]
public class UpgradeFileManagerTests
{
    /// <summary>
    /// Static initialisation needs a connected device; if DeviceManager gives no item, the member
    /// access throws when the class first loads.
    /// </summary>
    private static readonly string VID = StringUtils.UShortToHexStrFill(DeviceManager.Instance.GetCurrentConnectProductItem()!.VID);
    private static readonly string PID = StringUtils.UShortToHexStrFill(DeviceManager.Instance.GetCurrentConnectProductItem()!.PID);

    /// <summary>
    /// Runs start with a firmware callback set, as ConnectionView sets it, until one of the last statuses.
    /// </summary>
    private static List<(UpgradeVersionStatusEnum Status, UpgradeFirmwareVersionItem? Data, int Progress, string Filepath)> Firmware(Action start, params UpgradeVersionStatusEnum[] last)
    {
        var reports = new List<(UpgradeVersionStatusEnum, UpgradeFirmwareVersionItem?, int, string)>();
        using var done = new ManualResetEventSlim();
        UpgradeFileManager.Instance.SetFirmwareVersionUpgradeCallback((status, data, progress, filepath) =>
        {
            reports.Add((status, data, progress, filepath));
            // For cancel runs, the download is cancelled from inside its own start report, so the
            // stop lands mid-download.
            if (status == UpgradeVersionStatusEnum.VersionDownloadStart && last.Contains(UpgradeVersionStatusEnum.VersionDownloadCancel))
            {
                UpgradeFileManager.Instance.DownloadFirmwareVersionCancel();
            }
            if (last.Contains(status))
            {
                done.Set();
            }
        });
        start();
        // The callback is cleared only after the wait, so no final report is lost.
        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        UpgradeFileManager.Instance.SetFirmwareVersionUpgradeCallback(null);
        return reports;
    }

    /// <summary>
    /// Every status a check can end in; Firmware stops waiting at whichever one comes first.
    /// </summary>
    private static readonly UpgradeVersionStatusEnum[] CHECK_RESULTS =
    {
        UpgradeVersionStatusEnum.None, UpgradeVersionStatusEnum.VersionEqual, UpgradeVersionStatusEnum.VersionLatest, UpgradeVersionStatusEnum.VersionNeedUpgrade
    };

    [Theory]
    [InlineData("1.0.0", UpgradeVersionStatusEnum.VersionNeedUpgrade)]
    [InlineData("1.2.0", UpgradeVersionStatusEnum.VersionEqual)]
    [InlineData("1.10.0", UpgradeVersionStatusEnum.VersionLatest)]
    public void FirmwareCheckComparesTheDeviceWithTheNewestVersionPartByPart(string deviceVersion, UpgradeVersionStatusEnum expected)
    {
        // The newest server version is 1.2.0. A device at 1.0.0 is older, at 1.2.0 equal, and at
        // 1.10.0 newer, because the parts are compared as numbers (10 > 2), not as text.
        var reports = Firmware(() => UpgradeFileManager.Instance.CheckFirmwareVersion("Demo", VID, PID, deviceVersion), CHECK_RESULTS);

        // A check reports exactly one status, and it carries the newest version item.
        Assert.Equal(expected, Assert.Single(reports).Status);
        Assert.Equal("1.2.0", reports[0].Data!.VersionName);
    }

    [Fact]
    public void AServerWithoutTheDevicesListGivesNone()
    {
        var reports = Firmware(() => UpgradeFileManager.Instance.CheckFirmwareVersion("Other", "FFFF", "FFFF", "1.0.0"), CHECK_RESULTS);

        Assert.Equal(UpgradeVersionStatusEnum.None, Assert.Single(reports).Status);
        // An unknown product has no list on the server, so the lookup gives null rather than an
        // empty list.
        Assert.Null(UpgradeFileManager.Instance.GetFirmwareVersionListInfo("Other", "FFFF", "FFFF"));
    }

    [Fact]
    public void TheVersionListIsNewestFirst()
    {
        var data = UpgradeFileManager.Instance.GetFirmwareVersionListInfo("Demo", VID, PID)!;

        // The list exposes Count and an indexer, so it is read by index.
        Assert.Equal(new[] { "1.2.0", "1.1.0", "1.0.0" }, Enumerable.Range(0, data.Count).Select(i => data[i].VersionName));
    }

    [Fact]
    public void TheDownloadedNewVersionIsInstalledOnTheDevice()
    {
        // A check with an old version picks 1.2.0 as the target, which the argument-less
        // DownloadFirmwareVersion then uses.
        Firmware(() => UpgradeFileManager.Instance.CheckFirmwareVersion("Demo", VID, PID, "1.0.0"), CHECK_RESULTS);

        // Failure is also a final status, so a failed download ends the wait instead of timing
        // out.
        var reports = Firmware(UpgradeFileManager.Instance.DownloadFirmwareVersion, UpgradeVersionStatusEnum.VersionReadyInstall, UpgradeVersionStatusEnum.VersionDownloadFailed);

        Assert.Equal(UpgradeVersionStatusEnum.VersionDownloadStart, reports[0].Status);
        Assert.Equal(100, reports.Last(r => r.Status == UpgradeVersionStatusEnum.VersionDownloading).Progress);
        Assert.Equal(new[] { UpgradeVersionStatusEnum.VersionDownloadSuccess, UpgradeVersionStatusEnum.VersionReadyInstall }, reports.Skip(reports.Count - 2).Select(r => r.Status));
        // The last report carries the path of the saved file.
        string filepath = reports.Last().Filepath;
        Assert.Equal("Demo_V1.2.0.bin", Path.GetFileName(filepath));

        // Installing the downloaded file shows it is usable as a device image.
        var install = DeviceManagerTests.Install(filepath);

        Assert.Contains(install, r => r.Status == DeviceUpgradeStatusEnum.Success);
    }

    [Fact]
    public void CancelStopsTheDownload()
    {
        // Index 1 is 1.1.0 in the newest-first list; the target is set directly instead of through
        // a check.
        UpgradeFileManager.Instance.SetUpgradeFirmwareVersion(UpgradeFileManager.Instance.GetFirmwareVersionListInfo("Demo", VID, PID)![1]);

        // ReadyInstall is also a final status, so a download that beats the cancel still ends the
        // wait, and the assert below then fails.
        var reports = Firmware(UpgradeFileManager.Instance.DownloadFirmwareVersion, UpgradeVersionStatusEnum.VersionDownloadCancel, UpgradeVersionStatusEnum.VersionReadyInstall);

        Assert.Equal(UpgradeVersionStatusEnum.VersionDownloadCancel, reports.Last().Status);
    }

    [Fact]
    public void AFileMissingOnTheServerFailsTheDownload()
    {
        // A made-up item whose relative Url does not exist on the server.
        UpgradeFileManager.Instance.SetUpgradeFirmwareVersion(new UpgradeFirmwareVersionItem { VersionName = "9.9.9", Url = "firmware/Demo_V9.9.9.bin" });

        var reports = Firmware(UpgradeFileManager.Instance.DownloadFirmwareVersion, UpgradeVersionStatusEnum.VersionDownloadFailed, UpgradeVersionStatusEnum.VersionReadyInstall);

        // Start followed directly by Failed, with no Downloading reports in between.
        Assert.Equal(new[] { UpgradeVersionStatusEnum.VersionDownloadStart, UpgradeVersionStatusEnum.VersionDownloadFailed }, reports.Select(r => r.Status));
    }

    [Fact]
    public void TheNewAppVersionIsFoundDownloadedAndUnzipped()
    {
        var reports = new List<(UpgradeVersionStatusEnum Status, UpgradeAppVersionItem Data, string Directory, string Filepath)>();
        // AutoResetEvent resets after each wait, so one event serves both the check phase and the
        // download phase.
        using var done = new AutoResetEvent(false);
        UpgradeFileManager.Instance.SetAppVersionUpgradeCallback((status, data, progress, directory, filepath) =>
        {
            reports.Add((status, data, directory, filepath));
            // These statuses end either phase: the check results, or the outcome of the download
            // and unzip.
            if (status == UpgradeVersionStatusEnum.VersionNeedUpgrade || status == UpgradeVersionStatusEnum.VersionReadyInstall || status == UpgradeVersionStatusEnum.None
                || status == UpgradeVersionStatusEnum.VersionDownloadFailed || status == UpgradeVersionStatusEnum.VersionUnzipFailed)
            {
                done.Set();
            }
        });

        UpgradeFileManager.Instance.CheckAppVersion();
        Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
        Assert.Equal(UpgradeVersionStatusEnum.VersionNeedUpgrade, reports.Last().Status);
        Assert.Equal("1.1.0", reports.Last().Data.VersionName);

        UpgradeFileManager.Instance.DownloadAppVersion();
        Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
        UpgradeFileManager.Instance.SetAppVersionUpgradeCallback(null);

        Assert.Equal(new[] { UpgradeVersionStatusEnum.VersionDownloadSuccess, UpgradeVersionStatusEnum.VersionUnzipStart, UpgradeVersionStatusEnum.VersionUnzipSuccess, UpgradeVersionStatusEnum.VersionReadyInstall },
            reports.Skip(reports.Count - 4).Select(r => r.Status));
        // version.txt in the unzipped folder proves extraction; the zip name keeps the
        // "<name>_V<version>.zip" pattern.
        Assert.Equal("1.1.0\n", File.ReadAllText(Path.Combine(reports.Last().Directory, "version.txt")));
        Assert.Equal("SoltaRa_V1.1.0.zip", Path.GetFileName(reports.Last().Filepath));
    }

    [Fact]
    public void CancelStopsTheAppDownload()
    {
        var reports = new List<UpgradeVersionStatusEnum>();
        using var done = new ManualResetEventSlim();
        UpgradeFileManager.Instance.SetAppVersionUpgradeCallback((status, data, progress, directory, filepath) =>
        {
            reports.Add(status);
            if (status == UpgradeVersionStatusEnum.VersionDownloadStart)
            {
                // Cancels from inside the start report; any later status releases the wait.
                UpgradeFileManager.Instance.DownloadAppVersionCancel();
            }
            else
            {
                done.Set();
            }
        });

        UpgradeFileManager.Instance.DownloadAppVersion();
        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        UpgradeFileManager.Instance.SetAppVersionUpgradeCallback(null);

        // Exactly start and then cancel: no progress, success or failure is reported after the
        // cancel.
        Assert.Equal(new[] { UpgradeVersionStatusEnum.VersionDownloadStart, UpgradeVersionStatusEnum.VersionDownloadCancel }, reports);
    }
}
