/*
 * Lists the firmware versions available for the connected device and lets the user pick one to
 * install, or choose a local .bin file instead. On construction the page loads the version list on
 * a background task and fills the UI through the dispatcher. The first entry goes into a separate
 * "latest version" panel and the rest go into VersionList, which is bound through DataContext.
 * Both install paths show a confirmation dialog, store the chosen version or path in a field, and
 * have the confirm handler close the page. The handler then passes that choice to the callback the
 * host registered with SetOlderVersionConfirmClick or SetLocalVersionConfirmClick.
 */
using SoltaRa.Common.Dialog;
using Device.Manager;
using Device.Models;
using SoltaRa.Upgrade;
using SoltaRa.Upgrade.Models;
using SoltaRa.Utils;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SoltaRa.Views.OtherVersion
{
    /// <summary>
    /// OtherVersionView.xaml 的交互逻辑
    /// </summary>
    public partial class OtherVersionView : Page
    {
        private string TAG = PageViewIDUtils.PageViewTag("OtherVersionView");
        /// <summary>
        /// Holds every loaded version except the first, which is shown in the latest-version panel
        /// instead; BtnInstall_Click treats a button's Tag as a position in this collection.
        /// </summary>
        public ObservableCollection<VersionItem> VersionList { get; set; }


        private OpenFileDialog mOpenFileDialog;
        /// <summary>
        /// Set to the first entry once loading finishes; until then it is null, which
        /// ShowInstallDialog ignores, so the latest-version button does nothing.
        /// </summary>
        private VersionItem mLatestVersionItem;
        /// <summary>
        /// Set only when the chosen file passes UpgradeUtils.IsLocalFirmwareFile and cleared when
        /// it fails, so the confirm handler never acts on a rejected file.
        /// </summary>
        private string mLocalUpgradeFirmwarePath;

        /// <summary>
        /// Version shown in the most recently opened install dialog; DialogBtnConfirmClickHandle
        /// reads it, so opening a second dialog replaces the first choice.
        /// </summary>
        private UpgradeFirmwareVersionItem mInstallFirmwareVersion;

        /// <summary>
        /// Host-supplied callbacks; either may be unset, and the confirm handlers check for null
        /// before calling.
        /// </summary>
        private OlderVersionConfirmCallback mOlderVersionConfirmClick;
        private LocalVersionConfirmCallback mLocalVersionConfirmClick;

        public OtherVersionView()
        {
            InitializeComponent();
            
            LogUtil.Info(TAG, "init");

            // UpdateUI must run first because it creates mOpenFileDialog, which
            // BtnLocalUpgrade_Click uses; InitViews runs last so loading starts only after the
            // labels are reset.
            UpdateUI();
            UpdateLanguage();
            UpdateBtnLocalUpgradeVisibility();
            ClearLatestVersionInfo();
            InitViews();
        }
        ~OtherVersionView()
        {
            LogUtil.Info(TAG, "Dispose");
        }

        public void SetOlderVersionConfirmClick(OlderVersionConfirmCallback callback)
        {
            mOlderVersionConfirmClick = callback;
        }

        public void SetLocalVersionConfirmClick(LocalVersionConfirmCallback callback)
        {
            mLocalVersionConfirmClick = callback;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "Page_Loaded");
            // Re-checked on every load because the local-upgrade setting can be toggled on the
            // settings page after this page was constructed.
            UpdateBtnLocalUpgradeVisibility();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "Page_Unloaded");
        }


        /// <summary>
        /// Hidden keeps the button's layout space, so the rest of the page does not shift when the
        /// setting changes.
        /// </summary>
        private void UpdateBtnLocalUpgradeVisibility()
        {
            if (Config.ConfigManager.Instance.IsLocalUpgradeEnable())
            {
                BtnLocalUpgrade.Visibility = Visibility.Visible;
            }
            else
            {
                BtnLocalUpgrade.Visibility = Visibility.Hidden;
            }
        }

        private void BtnLocalUpgrade_Click(object sender, RoutedEventArgs e)
        {
            mOpenFileDialog.Filter = "二进制文件(*.bin) | *.bin";
            // ShowDialog returns a nullable bool, so comparing with true treats both Cancel
            // (false) and no result (null) as "do nothing".
            var result = mOpenFileDialog.ShowDialog();
            if (result == true)
            {
                string filename = mOpenFileDialog.FileName;
                UpgradeFirmware(filename);
            }
        }





        /// <summary>
        /// Validates the chosen file and either opens a confirmation dialog or shows an "invalid
        /// filename" message box; no upgrade starts until the user confirms.
        /// </summary>
        private void UpgradeFirmware(string path)
        {
            if (UpgradeUtils.IsLocalFirmwareFile(path))
            {
                mLocalUpgradeFirmwarePath = path;

                LocalUpgradeShowDialogConfirm();
            }
            else
            {
                mLocalUpgradeFirmwarePath = null;
                string title = PageViewUtils.GetLanguageString(TextConstUtils.Connect_LocalUpgradeTitle);
                string tips = PageViewUtils.GetLanguageString(TextConstUtils.Connect_FirmwareFilenameInvalidTips);
                MessageBoxUtils.ShowInformationMessageBox(title, tips);
            }
        }


        private void LocalUpgradeShowDialogConfirm()
        {
            // The confirmation text puts the file name from FileUtils.GetFileName in place of the
            // "X.X.X" placeholder of the localized string.
            string firmwareVersion = FileUtils.GetFileName(mLocalUpgradeFirmwarePath);

            string title = PageViewUtils.GetLanguageString(TextConstUtils.Connect_LocalUpgradeTitle);
            string msg = PageViewUtils.GetLanguageString(TextConstUtils.Connect_UpgradeToVersionTips);
            msg = msg.Replace("X.X.X", firmwareVersion);

            MessageDialog messageDialog = new MessageDialog(title, msg, LocalUpgradeShowDialogConfirmClickHandle, null);
            messageDialog.Show(MainWindow.GetMainContent());
        }

        private void LocalUpgradeShowDialogConfirmClickHandle()
        {
            // The page is popped before the callback runs, so the host receives the path after
            // this page has left the navigation stack.
            if (mLocalUpgradeFirmwarePath != null)
            {
                ClosePage();

                if (mLocalVersionConfirmClick != null)
                {
                    mLocalVersionConfirmClick(mLocalUpgradeFirmwarePath);
                }
            }
        }



        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            LogUtil.Info(TAG, "btn close click");
            ClosePage();
        }

        private void ClosePage()
        {
            MainWindow.Pop();
        }


        private void UpdateUI()
        {
            // The file dialog is created once here and reused by every local-upgrade click.
            PageViewUtils.SetDefaultUI(this);
            mOpenFileDialog = new OpenFileDialog();
        }

        private void UpdateLanguage()
        {
            LabelLatestVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_LatestVersionTitle);
            LabelOldVersionTitle.Content = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_OldVersionTitle);
            BtnLocalUpgrade.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_LocalUpgradeTitle);
        }



        private void InitViews()
        {
            // VersionList is a plain auto-property without change notification, so it is created
            // before DataContext is set; bindings then see the collection and follow its Add/Clear
            // through ObservableCollection.
            VersionList = new ObservableCollection<VersionItem>();
            DataContext = this;

            LoadVersionList();
        }

        private void LoadVersionList()
        {
            // The device lookup and the version list query run off the UI thread; every control
            // and VersionList change is sent back through Dispatcher.Invoke. If no product is
            // connected, nothing is changed and the page keeps the empty state set by the
            // constructor.
            Task.Run(() => {

                ProductItem item = DeviceManager.Instance.GetCurrentConnectProductItem();
                if (item != null)
                {
                    string productName = item.ProductName;
                    // VID and PID are turned into hex strings before the query; UpgradeFileManager
                    // matches them together with the product name.
                    string vid = StringUtils.UShortToHexStrFill(item.VID);
                    string pid = StringUtils.UShortToHexStrFill(item.PID);

                    UpgradeFirmwareVersionListData data = UpgradeFileManager.Instance.GetFirmwareVersionListInfo(productName, vid, pid);
                    if (data != null && data.Count > 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            ShowLatestVersionInfo(true);
                            // Clearing before refilling keeps repeated loads from adding the same
                            // rows twice.
                            VersionList.Clear();

                            VersionItem versionItem = null;
                            UpgradeFirmwareVersionItem versionInfo = null;

                            for (int i = 0; i < data.Count; i++)
                            {
                                versionInfo = data[i];

                                versionItem = new VersionItem();
                                versionItem.VersionName = "V" + versionInfo.VersionName;

                                // The device version is compared with the raw VersionName, without
                                // the "V" display prefix. For example, a device on "1.2.0" and an
                                // entry "1.2.0" give a disabled "installed" button, while any
                                // other entry gets an enabled "install" button.
                                if (DeviceManager.Instance.GetFirmwareVersion().Equals(versionInfo.VersionName))
                                {
                                    versionItem.ButtonEnable = false;
                                    versionItem.ButtonTitle = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_InstalledTitle);
                                }
                                else
                                {
                                    versionItem.ButtonEnable = true;
                                    versionItem.ButtonTitle = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_InstallTitle);
                                }

                                versionItem.ExtendObject = versionInfo;

                                // Entry 0 fills the latest-version panel; later entries get Index
                                // i - 1 so that Index equals their position in VersionList. With
                                // three entries, entry 1 becomes VersionList[0] with Index 0 and
                                // entry 2 becomes VersionList[1] with Index 1.
                                if (i == 0)
                                {
                                    versionItem.Index = i;
                                    mLatestVersionItem = versionItem;

                                    LabelLatestVersionName.Content = versionItem.VersionName;
                                    BtnLatestVersion.Content = versionItem.ButtonTitle;
                                    BtnLatestVersion.IsEnabled = versionItem.ButtonEnable;
                                }
                                else
                                {
                                    versionItem.Index = i - 1;
                                    VersionList.Add(versionItem);
                                }
                            }
                        });
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => {
                            // An empty or null result collapses the latest-version panel and
                            // empties the older-version list.
                            ShowLatestVersionInfo(false);
                            VersionList.Clear();
                        });
                    }
                }
            });
        }

        private void ShowLatestVersionInfo(bool show)
        {
            if (show)
            {
                LatestVersionInfoBG.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed also frees the panel's layout space, unlike the Hidden used for the
                // local-upgrade button.
                LatestVersionInfoBG.Visibility = Visibility.Collapsed;
            }
        }

        private void ClearLatestVersionInfo()
        {
            LabelLatestVersionName.Content = "";
            BtnLatestVersion.Content = "";
            // The button is re-enabled here, so a previous "installed" state does not carry over
            // before new data arrives.
            BtnLatestVersion.IsEnabled = true;
        }

        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                LogUtil.Info(TAG, "index = " + button.Tag?.ToString());

                // The Tag is parsed as a VersionList position; values outside 0..Count-1 are
                // ignored instead of indexing out of range.
                int index = int.Parse(button.Tag.ToString());
                if (index >= 0 && index < VersionList.Count)
                {
                    VersionItem item = VersionList[index];
                    ShowInstallDialog(item);
                }
            }


        }

        /// <summary>
        /// The page is closed and the host callback is notified before the chosen version is handed
        /// to UpgradeFileManager and its firmware download is started.
        /// </summary>
        private void DialogBtnConfirmClickHandle()
        {
            if (mInstallFirmwareVersion != null)
            {
                ClosePage();

                if (mOlderVersionConfirmClick != null)
                {
                    mOlderVersionConfirmClick(mInstallFirmwareVersion);
                }

                UpgradeFileManager.Instance.SetUpgradeFirmwareVersion(mInstallFirmwareVersion);
                UpgradeFileManager.Instance.DownloadFirmwareVersion();
            }
        }


        private void ListViewOldVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the selection right away keeps list rows from staying highlighted; rows
            // act only through their buttons.
            ListViewOldVersion.SelectedIndex = -1;
        }

        private void BtnLatestVersion_Click(object sender, RoutedEventArgs e)
        {
            ShowInstallDialog(mLatestVersionItem);
        }


        /// <summary>
        /// Only a VersionItem whose ExtendObject is an UpgradeFirmwareVersionItem opens a dialog;
        /// anything else is ignored silently. Unlike the local-upgrade dialog, this one is shown in
        /// the page's own MainContent.
        /// </summary>
        private void ShowInstallDialog(VersionItem item)
        {
            if (item != null)
            {
                UpgradeFirmwareVersionItem value = item.ExtendObject as UpgradeFirmwareVersionItem;
                if (value != null)
                {
                    string title = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_DialogInstallTitle);
                    string msg = PageViewUtils.GetLanguageString(TextConstUtils.OtherVersion_DialogInstallMsg);
                    msg = msg.Replace("X.X.X", value.VersionName);

                    mInstallFirmwareVersion = value;

                    MessageDialog messageDialog = new MessageDialog(title, msg, DialogBtnConfirmClickHandle, null);
                    messageDialog.SetTitleAndTipsTextAlignment(HorizontalAlignment.Stretch, HorizontalAlignment.Stretch);
                    messageDialog.Show(MainContent);
                }
            }
        }

        /// <summary>
        /// Bold hover feedback applies only to enabled buttons, so the disabled "installed" entry
        /// shows no hover effect.
        /// </summary>
        private void BtnInstallVersion_MouseEnter(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.IsEnabled)
            {
                button.FontWeight = FontWeights.Bold;
            }
        }

        private void BtnInstallVersion_MouseLeave(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.IsEnabled)
            {
                button.FontWeight = FontWeights.Normal;
            }
        }
    }


    /// <summary>
    /// Row model for the version lists; ExtendObject carries the UpgradeFirmwareVersionItem so
    /// ShowInstallDialog can get back the version that the row was built from.
    /// </summary>
    public class VersionItem
    {
        public int Index { get; set; }
        public string VersionName { get; set; }
        public string UpdateMsg { get; set; }
        public string ButtonTitle { get; set; }
        public bool ButtonEnable { get; set; }
        public object ExtendObject { get; set; }
        public VersionItem() { }
    }

}
