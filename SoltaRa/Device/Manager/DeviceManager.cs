/*
 * Holds one device handle, opened when Instance is first used and replaced by Reconnect. It turns
 * that handle into a ProductItem and a firmware version string. It runs firmware upgrades on a
 * worker thread. Both public upgrade methods share one path. That path reports Start, Upgrading
 * progress, then Success or Failed, and always Finish.
 */
using Device.Models;
using HidDfuAPI;
using SoltaRa.Utils;
using System.Threading.Tasks;

namespace Device.Manager
{
    /// <summary>
    /// msg is empty except with Failed, where it holds the error text.
    /// </summary>
    public delegate void DeviceUpgradeStatusCallback(DeviceUpgradeStatusEnum status, int progress, string msg);
    public delegate void DeviceConnectCallback();

    /// <summary>
    /// The attached device, reached through the HID DFU library. Installs run on a worker thread and
    /// report through the caller's callback from there.
    /// </summary>
    public class DeviceManager
    {
        public static DeviceManager Instance { get; } = new DeviceManager();

        /// <summary>
        /// Null when Open finds no device. Every member then checks for null.
        /// </summary>
        private HidDfuDevice? mDevice = HidDfuDevice.Open();
        private DeviceConnectCallback? mDeviceConnectCallback;

        private DeviceManager()
        {
        }

        /// <summary>
        /// Called after each Reconnect, once the device is open again.
        /// </summary>
        public void SetDeviceConnectCallback(DeviceConnectCallback? callback)
        {
            mDeviceConnectCallback = callback;
        }

        public ProductItem? GetCurrentConnectProductItem()
        {
            // A local copy, so a Reconnect on another thread cannot swap the handle between the
            // null check and its use.
            HidDfuDevice? device = mDevice;
            if (device == null)
            {
                return null;
            }
            return new ProductItem
            {
                ProductName = device.ProductName,
                VID = device.VID,
                PID = device.PID,
                ProductImageName = StringUtils.UShortToHexStrFill(device.VID) + "_" + StringUtils.UShortToHexStrFill(device.PID) + ".png"
            };
        }

        public string GetFirmwareVersion()
        {
            // Empty when no device is open.
            return mDevice?.FirmwareVersion ?? "";
        }

        public void UpgradeDownloadFirmwareFile(string filepath, DeviceUpgradeStatusCallback callback)
        {
            Upgrade(filepath, callback);
        }

        public void UpgradeLocalFirmwareFile(string filepath, DeviceUpgradeStatusCallback callback)
        {
            Upgrade(filepath, callback);
        }

        private void Upgrade(string filepath, DeviceUpgradeStatusCallback callback)
        {
            // Returns at once. The callback is invoked from the pool thread.
            Task.Run(() =>
            {
                callback(DeviceUpgradeStatusEnum.Start, 0, "");
                HidDfuDevice? device = mDevice;
                // An empty error string counts as success. Any other text is passed to Failed.
                string error = device == null
                    ? "No device connected"
                    : device.Upgrade(filepath, progress => callback(DeviceUpgradeStatusEnum.Upgrading, progress, ""));
                if (error.Length == 0)
                {
                    callback(DeviceUpgradeStatusEnum.Success, 100, "");
                }
                else
                {
                    callback(DeviceUpgradeStatusEnum.Failed, 0, error);
                }
                // Sent after both Success and Failed, so a receiver can clean up in one place.
                callback(DeviceUpgradeStatusEnum.Finish, 100, "");
            });
        }

        public void UpgradeStop()
        {
            mDevice?.Stop();
        }

        public void Reconnect()
        {
            // The old handle is closed before the new one is opened. The callback then runs on the
            // caller's thread, even when no device was found.
            mDevice?.Close();
            mDevice = HidDfuDevice.Open();
            mDeviceConnectCallback?.Invoke();
        }
    }
}
