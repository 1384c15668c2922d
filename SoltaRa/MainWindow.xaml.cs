using Device.Manager;
using SoltaRa.Views.Connect;
using SoltaRa.Views.OtherVersion;
using SoltaRa.Views.Setting;
using System.Windows;
using System.Windows.Controls;

namespace SoltaRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. The pages reach the one window through its static
    /// members.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static MainWindow? sInstance;

        public MainWindow()
        {
            InitializeComponent();
            sInstance = this;

            DeviceManager.Instance.SetDeviceConnectCallback(DeviceConnectHandle);
            FrameContent.Navigate(new ConnectionView());
        }

        /// <summary>
        /// Reconnect reports from a worker thread: a fresh connection page reads the device again.
        /// </summary>
        private void DeviceConnectHandle()
        {
            Dispatcher.Invoke(() => FrameContent.Navigate(new ConnectionView()));
        }

        /// <summary>
        /// The root grid, for dialogs laid over everything.
        /// </summary>
        public static Panel GetMainContent()
        {
            return sInstance!.MainContent;
        }

        public static void Pop()
        {
            if (sInstance!.FrameContent.CanGoBack)
            {
                sInstance.FrameContent.GoBack();
            }
        }

        public static OtherVersionView ToOtherVersionView()
        {
            var view = new OtherVersionView();
            sInstance!.FrameContent.Navigate(view);
            return view;
        }

        public static void BtnMenuVisibility(bool visible)
        {
            sInstance!.MenuBG.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        private void BtnMenuSetting_Click(object sender, RoutedEventArgs e)
        {
            FrameContent.Navigate(new SettingView());
        }
    }
}
