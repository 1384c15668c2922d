/*
 * Splash overlay that ConnectionView shows for about a second, with the connected product's image
 * and name and a localized "connected" label. It fills itself once in the constructor from
 * DeviceManager's current product item. With no product, the image and name are blank.
 */
using SoltaRa.Common.Dialog;
using Device.Manager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SoltaRa.Utils;

namespace SoltaRa.Views.Connect
{
    /// <summary>
    /// ProductPromptView.xaml 的交互逻辑
    /// </summary>
    public partial class ProductPromptView : Grid
    {
        private string TAG = PageViewIDUtils.PageViewTag("ProductPromptView");

        public ProductPromptView()
        {
            InitializeComponent();
            LogUtil.Info(TAG, "Init");
            // Gives the overlay the default background so it covers the page beneath it.
            PageViewUtils.SetDefaultBackground(this);
            UpdateProductVersionInfo();
        }

        ~ProductPromptView()
        {
            LogUtil.Info(TAG, "Destroy");
        }

        private void UpdateProductVersionInfo()
        {
            var productItem = DeviceManager.Instance.GetCurrentConnectProductItem();
            if (productItem != null)
            {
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
            // The label is set even when no product is connected.
            LabelConnected.Content = PageViewUtils.GetLanguageString(TextConstUtils.Connect_ConnectedTitle);
        }
    }
}
