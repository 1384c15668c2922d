/*
 * Tests DeviceManager's firmware install against the HidDfuDevice, which reads device.json and
 * reports progress from the image length. The Install helper starts an upgrade and blocks until
 * the callback reports Finish, so each test sees the complete, ordered status list. The device's
 * installed version outlives reconnects, so the tests share device state.
 */
using Device.Manager;
using HidDfuAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SoltaRa.Tests;

public class DeviceManagerTests
{
    /// <summary>
    /// Installs the image as ConnectionView does and waits for Finish.
    /// </summary>
    internal static List<(DeviceUpgradeStatusEnum Status, int Progress, string Msg)> Install(string imagePath)
    {
        // Filled by the callback and read only after Finish has been signalled.
        var reports = new List<(DeviceUpgradeStatusEnum, int, string)>();
        using var finished = new ManualResetEventSlim();
        DeviceManager.Instance.UpgradeDownloadFirmwareFile(imagePath, (status, progress, msg) =>
        {
            reports.Add((status, progress, msg));
            if (status == DeviceUpgradeStatusEnum.Finish)
            {
                finished.Set();
            }
        });
        // If Finish does not arrive within 30 seconds, the test fails instead of hanging.
        Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
        return reports;
    }

    internal static string WriteImage(string fileName, int length)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, fileName);
        // The bytes are all zero: the device only uses the length for progress and takes the
        // version from the file name.
        File.WriteAllBytes(path, new byte[length]);
        return path;
    }

    [Fact]
    public void InstallReportsProgressToSuccessAndTheReconnectedDeviceHasTheImagesVersion()
    {
        // With 300 bytes sent in 64-byte chunks, the device's send phase reports 0, 17, 34, 51 and
        // 68, then 80 to 100 in steps of five.
        var reports = Install(WriteImage("Demo_V1.3.0.bin", 300));

        Assert.Equal(DeviceUpgradeStatusEnum.Start, reports[0].Status);
        var progress = reports.Where(r => r.Status == DeviceUpgradeStatusEnum.Upgrading).Select(r => r.Progress).ToList();
        // Progress must never go backwards.
        Assert.Equal(progress.OrderBy(p => p), progress);
        // At least one value must come from the send phase, strictly between 0 and the reboot
        // mark.
        Assert.Contains(progress, p => p > 0 && p < HidDfuAPIConst.PROGRESS_REBOOT_VALUE);
        Assert.Equal(100, progress.Last());
        Assert.Equal(new[] { DeviceUpgradeStatusEnum.Success, DeviceUpgradeStatusEnum.Finish }, reports.Skip(reports.Count - 2).Select(r => r.Status));

        bool connected = false;
        DeviceManager.Instance.SetDeviceConnectCallback(() => connected = true);
        // Reconnect reopens the device, and the installed version survives close and open, so the
        // reopened device reports 1.3.0.
        DeviceManager.Instance.Reconnect();
        // Clearing the callback keeps later tests on this singleton from calling into this test's
        // local.
        DeviceManager.Instance.SetDeviceConnectCallback(null);

        Assert.True(connected);
        Assert.Equal("1.3.0", DeviceManager.Instance.GetFirmwareVersion());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AMissingOrEmptyImageFailsWithAMessage(bool exists)
    {
        // The file has zero bytes, so exists true covers an empty image and exists false, after
        // the delete, covers a missing one.
        string path = WriteImage("Demo_V1.4.0.bin", 0);
        if (!exists)
        {
            File.Delete(path);
        }

        var reports = Install(path);

        Assert.Equal(new[] { DeviceUpgradeStatusEnum.Start, DeviceUpgradeStatusEnum.Failed, DeviceUpgradeStatusEnum.Finish }, reports.Select(r => r.Status));
        // reports[1] is the Failed entry, which must carry the reason.
        Assert.NotEmpty(reports[1].Msg);
    }

    [Fact]
    public void UpgradeStopEndsARunningInstallAsFailed()
    {
        var reports = new List<DeviceUpgradeStatusEnum>();
        using var finished = new ManualResetEventSlim();
        // 64000 bytes is 1000 chunks at 10 ms each, about 10 seconds of sending, which leaves time
        // to stop midway.
        DeviceManager.Instance.UpgradeLocalFirmwareFile(WriteImage("Demo_V1.5.0.bin", 64000), (status, progress, msg) =>
        {
            reports.Add(status);
            if (status == DeviceUpgradeStatusEnum.Upgrading && progress > 0)
            {
                // Stops on the first nonzero progress, during the send phase; this may run more
                // than once if further progress arrives before the stop takes effect.
                DeviceManager.Instance.UpgradeStop();
            }
            if (status == DeviceUpgradeStatusEnum.Finish)
            {
                finished.Set();
            }
        });

        Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(new[] { DeviceUpgradeStatusEnum.Failed, DeviceUpgradeStatusEnum.Finish }, reports.Skip(reports.Count - 2));
        // The device records a version only after a complete run, so a stopped install must not
        // report 1.5.0.
        Assert.NotEqual("1.5.0", DeviceManager.Instance.GetFirmwareVersion());
    }
}
