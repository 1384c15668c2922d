/*
 * Each constant's value is the same as its name. PageViewUtils.GetLanguageString looks the key up
 * in the application resources. A key that is not found is shown as the key text itself, so a
 * missing entry appears as this name on screen. Adding a text means adding both a constant here
 * and a resource with the same key.
 */
namespace SoltaRa.Utils
{
    /// <summary>
    /// The keys of the texts in Resources/Strings.xaml.
    /// </summary>
    public static class TextConstUtils
    {
        /// <summary>
        /// Texts used while a device is connected, such as its version, new version and local
        /// upgrade titles.
        /// </summary>
        public const string Connect_BeginUpgradeTitle = "Connect_BeginUpgradeTitle";
        public const string Connect_ConnectedTitle = "Connect_ConnectedTitle";
        public const string Connect_FirmwareFilenameInvalidTips = "Connect_FirmwareFilenameInvalidTips";
        public const string Connect_FirmwareVersionTitle = "Connect_FirmwareVersionTitle";
        public const string Connect_LocalUpgradeTitle = "Connect_LocalUpgradeTitle";
        public const string Connect_NewVersionTitle = "Connect_NewVersionTitle";
        public const string Connect_OtherVersionTitle = "Connect_OtherVersionTitle";
        public const string Connect_UpgradeToVersionTips = "Connect_UpgradeToVersionTips";
        public const string Connect_UpgradeVersionTitle = "Connect_UpgradeVersionTitle";
        public const string Connect_VersionLatestTips = "Connect_VersionLatestTips";
        public const string Connect_VersionNeedUpdate = "Connect_VersionNeedUpdate";
        /// <summary>
        /// Titles and messages for the list of other versions and its install dialog.
        /// </summary>
        public const string OtherVersion_DialogInstallMsg = "OtherVersion_DialogInstallMsg";
        public const string OtherVersion_DialogInstallTitle = "OtherVersion_DialogInstallTitle";
        public const string OtherVersion_InstallTitle = "OtherVersion_InstallTitle";
        public const string OtherVersion_InstalledTitle = "OtherVersion_InstalledTitle";
        public const string OtherVersion_LatestVersionTitle = "OtherVersion_LatestVersionTitle";
        public const string OtherVersion_OldVersionTitle = "OtherVersion_OldVersionTitle";
        /// <summary>
        /// Setting titles for software version, update checks and local upgrade.
        /// </summary>
        public const string Setting_AppSettingTitle = "Setting_AppSettingTitle";
        public const string Setting_CheckUpdateTitle = "Setting_CheckUpdateTitle";
        public const string Setting_LocalUpgradeTitle = "Setting_LocalUpgradeTitle";
        public const string Setting_SoftwareVersionTitle = "Setting_SoftwareVersionTitle";
        /// <summary>
        /// Texts for app and firmware version checks, downloads and device upgrade progress.
        /// </summary>
        public const string Upgrade_AppVersionLatestTips = "Upgrade_AppVersionLatestTips";
        public const string Upgrade_AppVersionNoUpdateTips = "Upgrade_AppVersionNoUpdateTips";
        public const string Upgrade_CheckVersionTitle = "Upgrade_CheckVersionTitle";
        public const string Upgrade_DownloadFailureTips = "Upgrade_DownloadFailureTips";
        public const string Upgrade_DownloadingTitle = "Upgrade_DownloadingTitle";
        public const string Upgrade_NewVersionTitle = "Upgrade_NewVersionTitle";
        public const string Upgrade_ProductPreparation = "Upgrade_ProductPreparation";
        public const string Upgrade_ProductSendingData = "Upgrade_ProductSendingData";
        public const string Upgrade_ProductUpgrading = "Upgrade_ProductUpgrading";
        /// <summary>
        /// Four numbered detail messages, kept as separate keys so each can be translated on its
        /// own.
        /// </summary>
        public const string Upgrade_StatusDetail1Msg = "Upgrade_StatusDetail1Msg";
        public const string Upgrade_StatusDetail2Msg = "Upgrade_StatusDetail2Msg";
        public const string Upgrade_StatusDetail3Msg = "Upgrade_StatusDetail3Msg";
        public const string Upgrade_StatusDetail4Msg = "Upgrade_StatusDetail4Msg";
        public const string Upgrade_StatusFailedMsg = "Upgrade_StatusFailedMsg";
        public const string Upgrade_StatusSuccessMsg = "Upgrade_StatusSuccessMsg";
        public const string Upgrade_StatusUpgradeMsg = "Upgrade_StatusUpgradeMsg";
        /// <summary>
        /// The failure text for a package that downloaded but could not be unzipped.
        /// </summary>
        public const string Upgrade_UnzipFailureTips = "Upgrade_UnzipFailureTips";
        public const string Upgrade_UpgradeSuccess = "Upgrade_UpgradeSuccess";
    }
}
