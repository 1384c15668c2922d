/*
 * Checks that settings reach config.json beside the test assembly and that firmware file names are
 * recognised. Each config assertion reads the saved file back, not only the in-memory getter.
 */
using SoltaRa.Config;
using SoltaRa.Utils;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace SoltaRa.Tests;

public class ConfigAndUtilsTests
{
    /// <summary>
    /// The file is parsed on every call, so it reflects whatever ConfigManager last wrote.
    /// </summary>
    private static JsonElement SavedConfig()
    {
        return JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json"))).RootElement;
    }

    [Fact]
    public void TheLocalUpgradeSettingIsSavedAndReadBack()
    {
        // Flipping the current value means the assertions pass only if a write really happens,
        // whatever an earlier run left.
        bool enable = !ConfigManager.Instance.IsLocalUpgradeEnable();

        ConfigManager.Instance.SetLocalUpgradeEnable(enable);

        Assert.Equal(enable, ConfigManager.Instance.IsLocalUpgradeEnable());
        Assert.Equal(enable, SavedConfig().GetProperty("LocalUpgradeEnable").GetBoolean());
    }

    [Fact]
    public void TheProductVersionHistoryHoldsEachEntryOnce()
    {
        ConfigManager.Instance.AddProductVersionHistory("0483", "5750", "7.7.7");
        // The identical second call checks that a repeated VID, PID and version is not appended
        // again.
        ConfigManager.Instance.AddProductVersionHistory("0483", "5750", "7.7.7");

        Assert.Single(SavedConfig().GetProperty("ProductVersionHistory").EnumerateArray(),
            e => e.GetProperty("VID").GetString() == "0483" && e.GetProperty("VersionName").GetString() == "7.7.7");
    }

    [Fact]
    public void OnlyAnExistingBinFileNamedWithAVersionIsALocalFirmwareFile()
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        string good = Path.Combine(directory, "Demo_V1.2.0.bin");
        // There is no "_V" before the version, so GetVersionName gives an empty string and the
        // check fails even though the file exists.
        string bad = Path.Combine(directory, "Demo_1.2.0.bin");
        File.WriteAllText(good, "image");
        File.WriteAllText(bad, "image");

        Assert.True(UpgradeUtils.IsLocalFirmwareFile(good));
        Assert.Equal("1.2.0", UpgradeUtils.GetVersionName(FileUtils.GetFileName(good)));
        Assert.False(UpgradeUtils.IsLocalFirmwareFile(bad));
        // This name is well formed but the file was never written, so File.Exists fails it.
        Assert.False(UpgradeUtils.IsLocalFirmwareFile(Path.Combine(directory, "Demo_V1.3.0.bin")));
    }
}
