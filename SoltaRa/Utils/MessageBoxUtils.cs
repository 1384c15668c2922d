/*
 * Shows an information box with one OK button. MessageBox.Show takes the text before the caption.
 */
using System.Windows;

namespace SoltaRa.Utils
{
    public static class MessageBoxUtils
    {
        public static void ShowInformationMessageBox(string title, string tips)
        {
            MessageBox.Show(tips, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
