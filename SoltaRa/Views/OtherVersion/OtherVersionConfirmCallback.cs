/*
 * Confirm callbacks: one takes an optional listed firmware version, the other a file path.
 */
using SoltaRa.Upgrade.Models;

namespace SoltaRa.Views.OtherVersion
{
    public delegate void OlderVersionConfirmCallback(UpgradeFirmwareVersionItem? version);
    public delegate void LocalVersionConfirmCallback(string filepath);
}
