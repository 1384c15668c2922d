/*
 * A dialog that the caller adds onto a panel with Show. Its constructor chooses whether a cancel
 * button is shown. Each button takes the dialog off its parent panel first and then runs the
 * handler given for it. A null handler only closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoltaRa.Common.Dialog
{
    public delegate void MessageDialogButtonClick();

    /// <summary>
    /// A message laid over a panel, with a confirm button and, in the four-argument form, a cancel
    /// button. A button removes the dialog, then calls its handler.
    /// </summary>
    public partial class MessageDialog : Grid
    {
        /// <summary>
        /// Either handler may be null. In that case the button only closes the dialog.
        /// </summary>
        private readonly MessageDialogButtonClick? mConfirmClick;
        private readonly MessageDialogButtonClick? mCancelClick;

        public MessageDialog(string title, string msg, MessageDialogButtonClick? confirm)
        {
            InitializeComponent();
            LabelTitle.Text = title;
            LabelTips.Text = msg;
            mConfirmClick = confirm;
            // The three-argument form never shows cancel. The four-argument form shows it again
            // after this runs.
            BtnCancel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then keeps the cancel handler and shows its
        /// button.
        /// </summary>
        public MessageDialog(string title, string msg, MessageDialogButtonClick? confirm, MessageDialogButtonClick? cancel)
            : this(title, msg, confirm)
        {
            mCancelClick = cancel;
            BtnCancel.Visibility = Visibility.Visible;
        }

        public void SetTitleAndTipsTextAlignment(HorizontalAlignment titleAlignment, HorizontalAlignment tipsAlignment)
        {
            LabelTitle.HorizontalAlignment = titleAlignment;
            LabelTips.HorizontalAlignment = tipsAlignment;
        }

        public void Show(Panel panel)
        {
            // The dialog is added as the panel's last child, so it is drawn above its siblings
            // with equal ZIndex.
            panel.Children.Add(this);
        }

        /// <summary>
        /// Does nothing if the dialog was never shown or was already removed.
        /// </summary>
        private void Close()
        {
            (Parent as Panel)?.Children.Remove(this);
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Closing before the handler runs lets the handler show a new dialog on the same
            // panel.
            Close();
            mConfirmClick?.Invoke();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            mCancelClick?.Invoke();
        }
    }
}
