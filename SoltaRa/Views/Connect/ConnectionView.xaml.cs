/*
 * Shows the connected device's image, name and firmware version, checks for newer firmware, and
 * drives an upgrade through an UpgradeView overlay. The constructor registers
 * UpgradeFirmwareVersionHandle with UpgradeFileManager before asking it to check the version. Each
 * report is marshalled to the UI thread, where it fills the new-version panel and badge and moves
 * the dialog's progress bar. When the download is done (VersionReadyInstall), the file is passed
 * to DeviceManager, whose reports go to UpgradeStatusChangedHandle. The bar's first 10 steps cover
 * the download and the rest cover the device transfer. mUpgradeDialog is the shared state: it is
 * null while no dialog is open, and closing the dialog triggers a background reconnect.
 */
using SoltaRa.Views.OtherVersion;
using SoltaRa.Common.Dialog;
using Device.Manager;
using HidDfuAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SoltaRa.Upgrade;
using SoltaRa.Upgrade.Models;
using SoltaRa.Utils;

namespace SoltaRa.Views.Connect
{
    /// <summary>
    /// ConnectionView.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectionView : Page
    {
        private string TAG = PageViewIDUtils.PageViewTag("ConnectionView");
        /// <summary>
        /// Share of the 0–100 progress bar given to the file download; the device transfer fills
        /// the rest. For example, download progress 50 shows as step 5.
        /// </summary>
        private int FILE_DOWNLOAD_PERCENT = 10;

        /// <summary>
        /// Non-null only while the upgrade overlay is in MainContent. ShowUpgradeDialog creates it
        /// and HiddenUpgradeDialog removes it and sets it to null. Every status handler checks it
        /// before touching the dialog.
        /// </summary>
        UpgradeView? mUpgradeDialog;
        /// <summary>
        /// Splash overlay added by the constructor and removed about one second later by
        /// HiddenProductDialog.
        /// </summary>
        ProductPromptView? mProductDialog;

        /// <summary>
        /// Newest version reported by the check, stored by ShowUpgradeVersionInfo; the upgrade
        /// confirmation reads its VersionName.
        /// </summary>
        UpgradeFirmwareVersionItem? mUpgradeFirmwareVersionItem;

        /// <summary>
        /// Top of the progress scale and the divisor in both progress formulas.
        /// </summary>
        int UPGRADE_PERCENT_FULL = 100;

        public ConnectionView()
        {
            InitializeComponent();
            LogUtil.Info(TAG, "init");
            // Registered before CheckFirmwareVersion runs, so the check's status reports have a
            // receiver.
            AddUpgradeStatusObserve();

            UpdateUI();
            UpdateLanguage();
            UpdateProductVersionInfo();

            // The new-version panel, the hover message and the badge start empty until the first
            // status report arrives.
            UpgradeInfoBGHidden();
            UpgradeInfoMsgBGHidden();
            UpgradeIDColorNone();
            CheckFirmwareVersion();
            ButtonOperationEnable(true);
            

            // Runs after the page is filled in; the splash removes itself after about a second.
            ShowProductDialog();
        }

        /// <summary>
        /// The finalizer only logs.
        /// </summary>
        ~ConnectionView()
        {
            LogUtil.Info(TAG, "Destroy");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "Page_Loaded");
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "Page_Unloaded");
        }

        private void ShowProductDialog()
        {
            // Reuses an existing instance if there is one.
            if (mProductDialog == null)
            {
                mProductDialog = new ProductPromptView();
            }
            MainContent.Children.Add(mProductDialog);

            HiddenProductDialog();
        }

        private void HiddenProductDialog()
        {
            // The sleep runs on a pool thread so the UI thread is not blocked. The removal goes
            // back through the Dispatcher because the UI elements belong to the UI thread. The
            // null check makes a second removal do nothing.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Application.Current.Dispatcher.Invoke(delegate {
                    if (mProductDialog != null)
                    {
                        MainContent.Children.Remove(mProductDialog);
                        mProductDialog = null;
                    }
                });
            });            
        }

        private void AddUpgradeStatusObserve()
        {
            // Status reports from UpgradeFileManager are routed to UpgradeFirmwareVersionHandle.
            UpgradeFileManager.Instance.SetFirmwareVersionUpgradeCallback(new UpgradeFirmwareVersionCallback(UpgradeFirmwareVersionHandle));
        }

        private void RemoveUpgradeStatusObserve()
        {
            // Passing null clears the registration.
            UpgradeFileManager.Instance.SetFirmwareVersionUpgradeCallback(null);
        }

        private void CheckFirmwareVersion()
        {
            var productItem = DeviceManager.Instance.GetCurrentConnectProductItem();
            // With no connected product, neither the check nor the history write happens, so the
            // new-version panel stays hidden.
            if (productItem != null)
            {
                string productName = productItem.ProductName;
                string vid = StringUtils.UShortToHexStrFill(productItem.VID);
                string pid = StringUtils.UShortToHexStrFill(productItem.PID);
                string versionName = DeviceManager.Instance.GetFirmwareVersion();

                // Results arrive later through UpgradeFirmwareVersionHandle, not as a return
                // value.
                UpgradeFileManager.Instance.CheckFirmwareVersion(productName, vid, pid, versionName);

                // The history write runs on the thread pool so the constructor does not wait for
                // it.
                Task.Run(() =>
                {
                    Config.ConfigManager.Instance.AddProductVersionHistory(vid, pid, versionName);
                });
            }
        }

        /// <summary>
        /// Called by UpgradeFileManager, possibly off the UI thread, so every branch that touches
        /// the UI goes through Dispatcher.Invoke, which waits until the UI thread has run the
        /// delegate. The check statuses set the badge and panel. The download statuses move the
        /// dialog from step 0 to step 10. VersionReadyInstall starts the device phase.
        /// </summary>
        private void UpgradeFirmwareVersionHandle(UpgradeVersionStatusEnum status, UpgradeFirmwareVersionItem? data, int progress, string filepath)
        {
            LogUtil.Info(TAG, "status = " + status.ToString() + ", progress = " + progress);
            switch (status)
            {
                // None is shown the same way as an up-to-date version: green badge, panel hidden.
                case UpgradeVersionStatusEnum.None:
                    Application.Current.Dispatcher.Invoke(delegate {
                        ShowUpgradeLatestInfo();
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionEqual:
                case UpgradeVersionStatusEnum.VersionLatest:
                    Application.Current.Dispatcher.Invoke(delegate {
                        ShowUpgradeLatestInfo();
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionNeedUpgrade:
                    Application.Current.Dispatcher.Invoke(delegate {
                        // Also stores data as the item BtnUpgrade will install.
                        ShowUpgradeVersionInfo(data);
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadStart:
                    Application.Current.Dispatcher.Invoke(delegate {
                        // Refreshes the stored item from the download's own data. A null here
                        // clears the version labels.
                        ShowUpgradeVersionInfo(data);
                        ButtonOperationEnable(false);
                        // The dialog exists only when an upgrade was started through
                        // ShowUpgradeDialog; without it, only the buttons are disabled.
                        if (mUpgradeDialog != null)
                        {
                            mUpgradeDialog.ShowButtonAbort();
                            string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                            int step = 0;
                            string detail = "";
                            string desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                        }
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionDownloading:
                    Application.Current.Dispatcher.Invoke(delegate {
                        ButtonOperationEnable(false);
                        if (mUpgradeDialog != null)
                        {
                            mUpgradeDialog.ShowButtonAbort();
                            string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                            // Integer scaling into the download share. Progress 50 gives 50*10/100
                            // = 5, progress 100 gives 10, and progress 9 gives 0.
                            int step = progress * FILE_DOWNLOAD_PERCENT / UPGRADE_PERCENT_FULL;
                            string detail = "";
                            string desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                        }
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadCancel:
                    Application.Current.Dispatcher.Invoke(delegate {
                        // Only the buttons are restored here; the dialog is closed by the abort
                        // handler that cancelled the download.
                        ButtonOperationEnable(true);
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadSuccess:
                    Application.Current.Dispatcher.Invoke(delegate {
                        ButtonOperationEnable(false);
                        if (mUpgradeDialog != null)
                        {
                            // Abort is switched off once the file is fully downloaded, before the
                            // device phase starts.
                            mUpgradeDialog.ButtonAbortEnable(false);
                            string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                            // The bar is held at 10, the end of the download share.
                            int step = FILE_DOWNLOAD_PERCENT;
                            string detail = "";
                            string desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadingTitle);
                            mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                        }
                    });
                    break;
                case UpgradeVersionStatusEnum.VersionDownloadFailed:
                    Application.Current.Dispatcher.Invoke(delegate {
                        ButtonOperationEnable(false);
                        if (mUpgradeDialog != null)
                        {
                            // The dialog switches to a Confirm button. Clicking it closes the
                            // dialog and starts a reconnect.
                            mUpgradeDialog.ShowButtonConfirm();
                            string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusFailedMsg);
                            string detail = "";
                            string content = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_DownloadFailureTips);
                            mUpgradeDialog.SetUpgradeFinishStatus(title, detail, content);
                        }
                    });
                    break;
                // download send file to device
                case UpgradeVersionStatusEnum.VersionReadyInstall:
                    Application.Current.Dispatcher.Invoke(delegate {
                        if (mUpgradeDialog != null)
                        {
                            mUpgradeDialog.ButtonAbortEnable(false);
                        }
                        // Starts the device-side transfer of the downloaded file. Its progress
                        // comes back through UpgradeStatusChangedHandle, not this method.
                        DeviceManager.Instance.UpgradeDownloadFirmwareFile(filepath, UpgradeStatusChangedHandle);
                    });
                    break;
                // Unzip statuses change nothing on this page.
                case UpgradeVersionStatusEnum.VersionUnzipStart:
                case UpgradeVersionStatusEnum.VersionUnzipSuccess:
                case UpgradeVersionStatusEnum.VersionUnzipFailed:
                    break;
            }
        }

        private void UpdateUI()
        {
            PageViewUtils.SetDefaultUI(this);
        }

        private void UpdateLanguage()
        {
            BtnOtherVersion.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_OtherVersionTitle);
            LabelFWVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_FirmwareVersionTitle);
            LabelUpgradeVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_NewVersionTitle);
            BtnUpgrade.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_BeginUpgradeTitle);
        }

        private void UpdateProductVersionInfo()
        {
            var productItem = DeviceManager.Instance.GetCurrentConnectProductItem();
            if (productItem != null)
            {
                // A missing image clears the picture rather than keeping an older one.
                BitmapImage? img = PageViewUtils.GetImage(productItem.ProductImageName);
                if (img != null)
                {
                    ImageProduct.Source = img;
                }
                else
                {
                    ImageProduct.Source = null;
                }
                LabelProductName.Content = productItem.ProductName;
            }
            else
            {
                ImageProduct.Source = null;
                LabelProductName.Content = "";
            }
            // The firmware version is shown whether or not a product item is available.
            LabelFWVersionValue.Content = DeviceManager.Instance.GetFirmwareVersion();
        }

        // update version info
        private void UpgradeInfoBGHidden()
        {
            UpgradeVersionInfoBG.Visibility = Visibility.Hidden;
        }
        private void ShowUpgradeLatestInfo()
        {
            // An up-to-date result hides the new-version panel and turns the badge green.
            UpgradeVersionInfoBG.Visibility = Visibility.Hidden;
            UpgradeIDColorLatestVersion();
        }

        private void UpgradeInfoMsgBGHidden()
        {
            UpgradeInfoMsgBG.Visibility = Visibility.Hidden;
        }

        private void UpgradeInfoMsgBGShow()
        {
            UpgradeInfoMsgBG.Visibility = Visibility.Visible;
        }

        private void UpgradeIDColorNone()
        {
            UpgradeIDColorView.Background = new SolidColorBrush(Colors.Transparent);
            LabelUpgradeIDInfo.Content = "";
        }

        private void UpgradeIDColorNewVersion()
        {
            // Orange badge with the "needs update" text.
            UpgradeIDColorView.Background = new SolidColorBrush(Color.FromRgb(0xF7, 0x91, 0x15));
            LabelUpgradeIDInfo.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_VersionNeedUpdate);
        }

        private void UpgradeIDColorLatestVersion()
        {
            // Green badge with the "latest version" text.
            UpgradeIDColorView.Background = new SolidColorBrush(Color.FromRgb(0x8D, 0xC6, 0x3F));
            LabelUpgradeIDInfo.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_VersionLatestTips);
            LabelFWVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_NewVersionTitle);
        }

        private void ShowUpgradeVersionInfo(UpgradeFirmwareVersionItem? data)
        {
            // The stored item is the one BtnUpgrade later installs. Passing null clears the labels
            // and disables BtnUpgrade, but leaves the badge as it was.
            mUpgradeFirmwareVersionItem = data;
            // The panel becomes visible even when data is null; only its labels are blanked.
            UpgradeVersionInfoBG.Visibility = Visibility.Visible;
            if (data != null)
            {
                LabelUpgradeVersionValue.Content = data.VersionName;
                LabelUpgradeMsg.Text = data.UpdateMsg;
                UpgradeIDColorNewVersion();
            }
            else
            {
                LabelUpgradeVersionValue.Content = "";
                LabelUpgradeMsg.Text = "";
            }

            BtnUpgrade.IsEnabled = data != null;
        }

        /// <summary>
        /// Device-side progress callback, marshalled to the UI thread. It handles Start, then
        /// Upgrading with rising progress, then Success or Failed, and finally Finish, which
        /// schedules the dialog to close. Any other status is ignored.
        /// </summary>
        private void UpgradeStatusChangedHandle(DeviceUpgradeStatusEnum status, int progress, string msg)
        {
            Application.Current.Dispatcher.Invoke(delegate {
                string strVersionTitle = "";
                if (mUpgradeDialog != null)
                {
                    // The version title is read only to tag the log line.
                    strVersionTitle = mUpgradeDialog.GetVersionTitle();
                }
                LogUtil.Info(TAG, strVersionTitle + ", UpgradeStatusChanged status = " + status.ToString() + ", progress = " + progress + ", msg = " + msg);
                if (DeviceUpgradeStatusEnum.Start == status)
                {
                    if (mUpgradeDialog != null)
                    {
                        mUpgradeDialog.ShowButtonAbort();
                        // Abort stays disabled while the device is being prepared.
                        mUpgradeDialog.ButtonAbortEnable(false);
                        string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                        // Start resumes at step 10, where the download share ends. A local
                        // install, which skips the download, also begins there.
                        int step = FILE_DOWNLOAD_PERCENT;
                        string detail = "";
                        string desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_ProductPreparation);
                        mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                    }
                }
                else if (DeviceUpgradeStatusEnum.Upgrading == status)
                {
                    if (mUpgradeDialog != null)
                    {
                        mUpgradeDialog.ShowButtonAbort();
                        string desc = "";
                        // Progress 0 means preparation and abort stays off. Values below
                        // HidDfuAPIConst.PROGRESS_REBOOT_VALUE mean data is being sent. Anything
                        // from that value up is shown as upgrading. In both of those later phases
                        // abort is enabled.
                        if (progress == 0)
                        {
                            desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_ProductPreparation);
                            mUpgradeDialog.ButtonAbortEnable(false);
                        }
                        else if (progress < HidDfuAPIConst.PROGRESS_REBOOT_VALUE)
                        {
                            desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_ProductSendingData);
                            mUpgradeDialog.ButtonAbortEnable(true);
                        }
                        else
                        {
                            desc = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_ProductUpgrading);
                            mUpgradeDialog.ButtonAbortEnable(true);
                        }
                        // Maps device progress 0–100 onto steps 10–100 with integer division. For
                        // example, progress 0 gives 10, progress 50 gives 10 + 4500/100 = 55, and
                        // progress 100 gives 100.
                        int step = FILE_DOWNLOAD_PERCENT + (progress * (UPGRADE_PERCENT_FULL - FILE_DOWNLOAD_PERCENT) / UPGRADE_PERCENT_FULL);
                        string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                        string detail = "";
                        // The detail text depends on the step. Steps 15–94 show detail 1; the
                        // first is progress 6, since 10 + 540/100 = 15, while progress 5 gives 14
                        // and shows none. Steps 95–99 show detail 2, from progress 95 (10 + 85).
                        // Step 100 shows no detail.
                        if (step >= 15 && step < 95)
                        {
                            detail = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusDetail1Msg);
                        }
                        else if (step >= 95 && step < UPGRADE_PERCENT_FULL)
                        {
                            detail = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusDetail2Msg);
                        }
                        mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                    }
                }
                else if (DeviceUpgradeStatusEnum.Success == status)
                {
                    if (mUpgradeDialog != null)
                    {
                        mUpgradeDialog.ShowButtonConfirm();
                        string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusSuccessMsg);
                        string detail = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusDetail3Msg);
                        string content = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_UpgradeSuccess);
                        mUpgradeDialog.SetUpgradeFinishStatus(title, detail, content);
                    }
                }
                else if (DeviceUpgradeStatusEnum.Failed == status)
                {
                    if (mUpgradeDialog != null)
                    {
                        mUpgradeDialog.ShowButtonConfirm();
                        string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusFailedMsg);
                        string detail = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusDetail4Msg);
                        // The failure content is the message the device manager passed in, not a
                        // localized string.
                        mUpgradeDialog.SetUpgradeFinishStatus(title, detail, msg);
                    }
                }
                else if (DeviceUpgradeStatusEnum.Finish == status)
                {
                    // Finish does not wait for a click; the dialog closes on a timer.
                    UpgradeFinishHandle();
                }
            });
        }

        private void UpgradeFinishHandle()
        {            
            // auto reconnect
            Task.Run(() => {
                // After 10 seconds the confirm path runs: it closes the dialog if it is still open
                // and starts a reconnect. If the user has already pressed Confirm, the dialog part
                // does nothing and Reconnect is requested again.
                System.Threading.Thread.Sleep(10000);
                Application.Current.Dispatcher.Invoke(delegate {
                    UpgradeDialogButtonConfirmClick();
                });
            });
        }

        private void BtnOtherVersion_Click(object sender, RoutedEventArgs e)
        {
            // ToOtherVersionView may return null, in which case no callbacks are attached.
            var view = MainWindow.ToOtherVersionView();
            if (view != null)
            {
                // The other-version view reports the user's choice through these two handlers.
                view.SetOlderVersionConfirmClick(new OlderVersionConfirmCallback(InstallVersionConfirmHandle));
                view.SetLocalVersionConfirmClick(new LocalVersionConfirmCallback(LocalVersionConfirmHandle));
            }
        }

        private void InstallVersionConfirmHandle(UpgradeFirmwareVersionItem? version)
        {
            // A null choice is ignored; otherwise the upgrade dialog opens titled with that
            // version's name.
            if (version != null)
            {
                string strVersion = version.VersionName;
                ShowUpgradeDialog(strVersion);
            }
        }

        private void LocalVersionConfirmHandle(string filepath)
        {
            if (filepath != null)
            {
                LogUtil.Info(TAG, "local upgrade confirm click");
                ButtonOperationEnable(false);
                // The dialog title is the version name taken from the file name.
                string version = UpgradeUtils.GetVersionName(FileUtils.GetFileName(filepath));
                ShowUpgradeDialog(version);

                // A local file skips the download and goes straight to the device, so the bar
                // starts at the device phase.
                DeviceManager.Instance.UpgradeLocalFirmwareFile(filepath, UpgradeStatusChangedHandle);
            }
        }

        private void BtnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            CheckUpgradeShowDialogConfirm();
        }

        private void CheckUpgradeShowDialogConfirm()
        {
            // The confirmation text replaces the "X.X.X" placeholder in the localized string with
            // the version name.
            string strVersion = mUpgradeFirmwareVersionItem.VersionName;
            string title = PageViewUtils.GetLanguageString(TextConstUtils.Connect_UpgradeVersionTitle);
            string tips = PageViewUtils.GetLanguageString(TextConstUtils.Connect_UpgradeToVersionTips);
            tips = tips.Replace("X.X.X", strVersion);
            // Only CheckUpgradeShowDialogConfirmClickHandle is given as a handler; the second slot
            // is null.
            MessageDialog md = new MessageDialog(title, tips, CheckUpgradeShowDialogConfirmClickHandle, null);
            md.Show(MainWindow.GetMainContent());
        }

        private void CheckUpgradeShowDialogConfirmClickHandle()
        {
            //close button
            ButtonOperationEnable(false);
            //show upgrade
            if (mUpgradeFirmwareVersionItem != null)
            {
                string strVersion = mUpgradeFirmwareVersionItem.VersionName;
                // The dialog is created before the download starts so the download's reports have
                // a dialog to update.
                ShowUpgradeDialog(strVersion);
                // Download progress returns through UpgradeFirmwareVersionHandle.
                UpgradeFileManager.Instance.DownloadFirmwareVersion();
            }
        }

        private void ButtonOperationEnable(bool enable)
        {
            // Both actions are always toggled together so neither can start while an upgrade runs.
            BtnUpgrade.IsEnabled = enable;
            BtnOtherVersion.IsEnabled = enable;
        }

        private void ShowUpgradeDialog(string version)
        {
            // Only one dialog at a time. If one is already open, the call changes nothing,
            // including the version title.
            if (mUpgradeDialog == null)
            {
                mUpgradeDialog = new UpgradeView();
                MainContent.Children.Add(mUpgradeDialog);

                // Menu buttons are hidden while the overlay is up; HiddenUpgradeDialog shows them
                // again.
                MainWindow.BtnMenuVisibility(false);

                mUpgradeDialog.SetVersionTitle(version);
                string title = PageViewUtils.GetLanguageString(TextConstUtils.Upgrade_StatusUpgradeMsg);
                int step = 0;
                string detail = "";
                string desc = "";
                mUpgradeDialog.SetUpgradeStatus(title, step, detail, desc);
                // The first handler is for Abort and the second for Confirm.
                mUpgradeDialog.SetButtonClick(new UpgradeDialogButtonClick(UpgradeDialogButtonAbortClick), new UpgradeDialogButtonClick(UpgradeDialogButtonConfirmClick));
            }
        }

        private void HiddenUpgradeDialog()
        {
            if (mUpgradeDialog != null)
            {
                MainContent.Children.Remove(mUpgradeDialog);

                MainWindow.BtnMenuVisibility(true);

                // Setting it to null makes later status reports skip the dialog updates.
                mUpgradeDialog = null;
            }
        }

        private void UpgradeDialogButtonAbortClick()
        {
            // stop download
            UpgradeFileManager.Instance.DownloadFirmwareVersionCancel();
            // stop upgrade
            DeviceManager.Instance.UpgradeStop();

            // close dialog
            HiddenUpgradeDialog();
            ButtonOperationEnable(true);
            // auto reconnect
            Task.Run(() => {
                // The reconnect runs on the thread pool so the click handler returns at once.
                DeviceManager.Instance.Reconnect();
            });
        }

        private void UpgradeDialogButtonConfirmClick()
        {
            // close dialog
            HiddenUpgradeDialog();
            // auto reconnect
            Task.Run(() => {
                DeviceManager.Instance.Reconnect();
            });
        }

        private void UpgradeTipsBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the tips button shows the message panel, and leaving hides it.
            UpgradeInfoMsgBGShow();
        }

        private void UpgradeTipsBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            UpgradeInfoMsgBGHidden();
        }
    }
    
}
