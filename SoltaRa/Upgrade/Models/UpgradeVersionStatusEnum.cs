/*
 * The statuses a version check and a download report. A check ends with None, VersionEqual,
 * VersionLatest or VersionNeedUpgrade. A download then goes through the later stages.
 */
namespace SoltaRa.Upgrade.Models
{
    public enum UpgradeVersionStatusEnum
    {
        None,
        VersionEqual,
        VersionLatest,
        VersionNeedUpgrade,
        VersionDownloadStart,
        VersionDownloading,
        VersionDownloadCancel,
        VersionDownloadSuccess,
        VersionDownloadFailed,
        VersionUnzipStart,
        VersionUnzipSuccess,
        VersionUnzipFailed,
        VersionReadyInstall
    }
}
