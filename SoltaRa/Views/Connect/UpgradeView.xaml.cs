/*
 * Code-behind for a Grid dialog whose setters write straight into named text fields and a progress
 * bar, with exactly one of two buttons visible at a time. Button clicks go to the two delegates
 * handed over through SetButtonClick, and until that call a click does nothing. The constructor
 * starts the dialog in its running state, with Abort shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoltaRa.Views.Connect
{
    /// <summary>
    /// A parameterless callback that a dialog button runs when clicked.
    /// </summary>
    public delegate void UpgradeDialogButtonClick();

    /// <summary>
    /// The upgrade dialog that ConnectionView lays over its page: the version, the status, the
    /// progress and an Abort or a Confirm button.
    /// </summary>
    public partial class UpgradeView : Grid
    {
        private UpgradeDialogButtonClick? mAbortClick;
        private UpgradeDialogButtonClick? mConfirmClick;

        public UpgradeView()
        {
            InitializeComponent();
            // The running state: Abort is visible and Confirm is collapsed until ShowButtonConfirm
            // swaps them.
            ShowButtonAbort();
        }

        public void SetVersionTitle(string version)
        {
            // Adds a leading "V", so "1.2.0" is shown as "V1.2.0" and GetVersionTitle gives back
            // the prefixed text, not the bare version.
            LabelVersionTitle.Text = "V" + version;
        }

        public string GetVersionTitle()
        {
            return LabelVersionTitle.Text;
        }

        public void SetUpgradeStatus(string title, int step, string detail, string desc)
        {
            LabelTitle.Text = title;
            // step goes straight into the bar as its value, so it is read against the bar's own
            // minimum and maximum.
            ProgressBarUpgrade.Value = step;
            LabelDetail.Text = detail;
            LabelDesc.Text = desc;
        }

        /// <summary>
        /// Unlike SetUpgradeStatus, this leaves the progress bar where it last was.
        /// </summary>
        public void SetUpgradeFinishStatus(string title, string detail, string content)
        {
            LabelTitle.Text = title;
            LabelDetail.Text = detail;
            LabelDesc.Text = content;
        }

        public void ShowButtonAbort()
        {
            BtnAbort.Visibility = Visibility.Visible;
            BtnConfirm.Visibility = Visibility.Collapsed;
        }

        public void ShowButtonConfirm()
        {
            BtnAbort.Visibility = Visibility.Collapsed;
            BtnConfirm.Visibility = Visibility.Visible;
        }

        public void ButtonAbortEnable(bool enable)
        {
            BtnAbort.IsEnabled = enable;
        }

        public void SetButtonClick(UpgradeDialogButtonClick abort, UpgradeDialogButtonClick confirm)
        {
            // Both callbacks are replaced together, so a later call overwrites the earlier pair.
            mAbortClick = abort;
            mConfirmClick = confirm;
        }

        private void BtnAbort_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes a click before SetButtonClick a no-op.
            mAbortClick?.Invoke();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            mConfirmClick?.Invoke();
        }
    }
}
