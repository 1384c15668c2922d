/*
 * Settings page that shows the app version, build-mode tags and a local-upgrade switch stored in
 * ConfigManager, and runs the app update check. The constructor registers UpgradeAppVersionHandle
 * with UpgradeFileManager, and the close button removes it again. A check leads to status
 * callbacks: "no update" or "latest" shows a message, and a new version opens a dialog whose
 * confirmation shows the download panel and starts the download. Progress statuses then move the
 * progress bar, failures show a tip and hide the panel after a delay, and "ready to install"
 * passes the unpacked files back for installation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SoltaRa.Common.Dialog;
using SoltaRa.Config;
using SoltaRa.Upgrade;
using SoltaRa.Upgrade.Models;
using SoltaRa.Utils;
using Microsoft.Win32;

namespace SoltaRa.Views.Setting
{
    /// <summary>
    /// SettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingView : Page
    {
        /// <summary>
        /// Milliseconds that a download or unzip failure message stays visible before the download
        /// panel is hidden; 3000 gives three seconds.
        /// </summary>
        private static int ERROR_TIPS_DELAY = 3000;

        private string TAG = PageViewIDUtils.PageViewTag("SettingView");


        private SaveFileDialog mSaveFileDialog;


        public SettingView()
        {
            InitializeComponent();

            LogUtil.Info(TAG, "init");

            mSaveFileDialog = new SaveFileDialog();

            // The callback is registered before the UI is built, so status updates from
            // UpgradeFileManager reach this page's handler from construction until BtnClose_Click
            // clears it.
            AddUpgradeStatusObserve();

            UpdateUI();
            UpdateLanguage();
        }
        ~SettingView()
        {
            LogUtil.Info(TAG, "Dispose");
        }


        private void AddUpgradeStatusObserve()
        {
            // UpgradeFileManager takes a single callback through a setter, so registering here
            // replaces any handler set earlier, and passing null clears it.
            UpgradeFileManager.Instance.SetAppVersionUpgradeCallback(UpgradeAppVersionHandle);
        }

        private void RemoveUpgradeStatusObserve()
        {
            UpgradeFileManager.Instance.SetAppVersionUpgradeCallback(null);
        }

        /// <summary>
        /// Maps each upgrade status to a UI change; every UI change goes through Dispatcher.Invoke,
        /// so the handler can be called from a non-UI thread. Cancel and the unzip start or success
        /// statuses are logged only.
        /// </summary>
        private void UpgradeAppVersionHandle(UpgradeVersionStatusEnum status, UpgradeAppVersionItem data, int progress, string sourceVersionDirectory, string sourceVersionFilePath)
        {
            string title = "";
            string msg = "";

            LogUtil.Info(TAG, "status = " + status.ToString() + ", progress = " + progress);

            switch (status)
            {
                case UpgradeVersionStatusEnum.None:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_CheckVersionTitle);
                            msg = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_AppVersionNoUpdateTips);

                            MessageDialog messageDialog = new MessageDialog(title, msg, null);
                            messageDialog.Show(MainContent);
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionEqual:
                case UpgradeVersionStatusEnum.VersionLatest:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_CheckVersionTitle);
                            msg = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_AppVersionLatestTips);

                            MessageDialog messageDialog = new MessageDialog(title, msg, null);
                            messageDialog.Show(MainContent);
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionNeedUpgrade:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_NewVersionTitle);
                            // The new-version dialog body is the version name, a colon, a line
                            // break and the update notes, and its confirm button calls
                            // DialogBtnConfirmClickHandle.
                            msg = data.VersionName + ":\n" + data.UpdateMsg + "\n";

                            MessageDialog messageDialog = new MessageDialog(title, msg, DialogBtnConfirmClickHandle, null);
                            messageDialog.SetTitleAndTipsTextAlignment(HorizontalAlignment.Stretch, HorizontalAlignment.Stretch);
                            messageDialog.Show(MainContent);
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadStart:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            ProgressBarDownload.Value = 0;
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionDownloading:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            ProgressBarDownload.Value = progress;
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadSuccess:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            // Success fills the bar to its Maximum, whatever that is set to,
                            // rather than assuming progress reached a fixed value.
                            ProgressBarDownload.Value = ProgressBarDownload.Maximum;
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadFailed:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadFailureTips);
                            ProgressBarDownload.Value = ProgressBarDownload.Maximum;

                            // The delay runs on a worker task so the UI thread is not blocked for
                            // ERROR_TIPS_DELAY; only the hide is sent back to the dispatcher.
                            System.Threading.Tasks.Task.Run(() => {
                                System.Threading.Thread.Sleep(ERROR_TIPS_DELAY);

                                Application.Current.Dispatcher.Invoke(() => {
                                    UpdateDownloadBGVisibility(false);
                                });
                            });
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadCancel:
                    break;
                case UpgradeVersionStatusEnum.VersionUnzipStart:
                    break;
                case UpgradeVersionStatusEnum.VersionUnzipSuccess:
                    break;
                case UpgradeVersionStatusEnum.VersionUnzipFailed:
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_UnzipFailureTips);
                            ProgressBarDownload.Value = ProgressBarDownload.Maximum;

                            System.Threading.Tasks.Task.Run(() => {
                                System.Threading.Thread.Sleep(ERROR_TIPS_DELAY);

                                Application.Current.Dispatcher.Invoke(() => {
                                    UpdateDownloadBGVisibility(false);
                                });
                            });
                        });

                    }
                    break;
                case UpgradeVersionStatusEnum.VersionReadyInstall:
                    {
                        // This status causes no UI change, so it runs on the calling thread and
                        // hands the unpacked directory and file path to InstallAppVersion.
                        LogUtil.Info(TAG, "sourceVersionDirectory = " + sourceVersionDirectory);
                        LogUtil.Info(TAG, "sourceVersionFilePath = " + sourceVersionFilePath);
                        UpgradeFileManager.Instance.InstallAppVersion(sourceVersionDirectory, sourceVersionFilePath);
                    }
                    break;

            }
        }

        private void DialogBtnConfirmClickHandle()
        {
            // The download panel is shown before the download starts; the label and bar are then
            // reset to the "downloading" state at 0.
            UpdateDownloadBGVisibility(true);

            UpgradeFileManager.Instance.DownloadAppVersion();
            LabelDownloadTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
            ProgressBarDownload.Value = 0;
        }

        private void UpdateUI()
        {
            PageViewUtils.SetDefaultUI(this);

            UpdateVersionInfo();
            UpdateBtnLocalUpgradeEnableInfo();

            UpdateDownloadBGVisibility(false);
        }

        private void UpdateLanguage()
        {
            LabelAppTitle.Text = PageViewUtils.GetLanguageString(TextConstUtils.Setting_AppSettingTitle);

            LabelAppModeTips.Text = "";

            // Tags are built by appending, and test environment wins over pre environment through
            // the else-if. For example, test environment with logging enabled gives "(Test
            // Env)(Log Open)"; with no flag set the label stays empty.
            if (ConfigManager.Instance.IsEnvTest() || 
                ConfigManager.Instance.IsEnvPre() || 
                ConfigManager.Instance.IsLogEnable() ||
                ConfigManager.Instance.IsTestModeEnable()
                )
            {
                if (ConfigManager.Instance.IsEnvTest())
                {
                    LabelAppModeTips.Text += "(Test Env)";
                }else if (ConfigManager.Instance.IsEnvPre())
                {
                    LabelAppModeTips.Text += "(Pre Env)";
                }
                

                if (ConfigManager.Instance.IsLogEnable())
                {
                    LabelAppModeTips.Text += "(Log Open)";
                }

                if (ConfigManager.Instance.IsTestModeEnable())
                {
                    LabelAppModeTips.Text += "(Test Mode)";
                }
            }
            

            BtnCheckVersion.Content = PageViewUtils.GetLanguageString(TextConstUtils.Setting_CheckUpdateTitle);

            LabelLocalUpgradeTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.Setting_LocalUpgradeTitle);
            LabelAppVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.Setting_SoftwareVersionTitle);

            UpdateVersionInfo();
        }

        private void UpdateVersionInfo()
        {
            string version = VersionUtils.GetAppVersion();
            // The version is shown with a "V" prefix, the same style the firmware list uses.
            LabelAppVersionValue.Content = "V" + version;
        }

        /// <summary>
        /// The switch image reflects the stored flag; the same IsLocalUpgradeEnable check decides
        /// whether OtherVersionView shows its local-upgrade button.
        /// </summary>
        private void UpdateBtnLocalUpgradeEnableInfo()
        {
            if (ConfigManager.Instance.IsLocalUpgradeEnable())
            {
                BtnLocalUpgradeImage.Source = PageViewUtils.GetImage("btn_switch_on.png");
            }
            else
            {
                BtnLocalUpgradeImage.Source = PageViewUtils.GetImage("btn_switch_off.png");
            }
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "btn close click");
            // The callback is cleared before popping so later upgrade statuses no longer reach
            // this page's controls.
            RemoveUpgradeStatusObserve();
            MainWindow.Pop();
        }

        private void BtnCheckVersion_Click(object sender, RoutedEventArgs e)
        {
            // The result comes back asynchronously through UpgradeAppVersionHandle, not as a
            // return value.
            UpgradeFileManager.Instance.CheckAppVersion();
        }

        private void BtnLocalUpgradeValue_Click(object sender, RoutedEventArgs e)
        {
            bool enable = ConfigManager.Instance.IsLocalUpgradeEnable();
            // Flips the stored setting and then redraws the switch from the stored value, not from
            // a local copy.
            ConfigManager.Instance.SetLocalUpgradeEnable(!enable);
            UpdateBtnLocalUpgradeEnableInfo();
        }


        private void BtnDownloadCancel_Click(object sender, RoutedEventArgs e)
        {
            // The panel is hidden right away; the VersionDownloadCancel status that may follow is
            // ignored by the handler.
            UpgradeFileManager.Instance.DownloadAppVersionCancel();
            UpdateDownloadBGVisibility(false);
        }

        private void UpdateDownloadBGVisibility(bool show)
        {
            if (show)
            {
                DownloadBG.Visibility = Visibility.Visible;
            }
            else
            {
                DownloadBG.Visibility = Visibility.Hidden;
            }
        }
    }
}
