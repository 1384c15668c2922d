using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SoltaRa.Utils
{
    public static class PageViewUtils
    {
        public static void SetDefaultUI(Page page)
        {
            page.Background = Brushes.White;
        }

        public static void SetDefaultBackground(Panel panel)
        {
            panel.Background = Brushes.White;
        }

        /// <summary>
        /// The text of a TextConstUtils key from the strings resource.
        /// </summary>
        public static string GetLanguageString(string key)
        {
            return Application.Current.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// An image of the program's Resources/Images, or null when the program has none of that
        /// name.
        /// </summary>
        public static BitmapImage? GetImage(string name)
        {
            try
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/" + name));
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
