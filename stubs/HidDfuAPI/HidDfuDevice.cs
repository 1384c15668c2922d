// Stand-in for the HID DFU device library, which this project cannot have. It simulates one attached
// device described by device.json beside this assembly (VID, PID, product name, firmware version);
// without that file no device is attached. An install really reads the image and reports progress
// from its length; afterwards the device reports the version in the image's file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace HidDfuAPI
{
    public static class HidDfuAPIConst
    {
        /// <summary>
        /// Progress below this value: the image is being sent. From it to 100: the device reboots and
        /// upgrades.
        /// </summary>
        public const int PROGRESS_REBOOT_VALUE = 80;
    }

    public delegate void HidDfuProgressCallback(int progress);

    public class HidDfuDevice
    {
        private const int SEND_CHUNK_SIZE = 64;
        private const int SEND_CHUNK_DELAY = 10;
        private const int REBOOT_STEP_DELAY = 50;

        /// <summary>
        /// The simulated device's firmware once an install succeeded; it outlives Close and Open.
        /// </summary>
        private static string? sInstalledVersion;

        private volatile bool mStop;

        public ushort VID { get; private set; }
        public ushort PID { get; private set; }
        public string ProductName { get; private set; } = "";
        public string FirmwareVersion { get; private set; } = "";

        /// <summary>
        /// Opens the attached device, or gives null when none is attached.
        /// </summary>
        public static HidDfuDevice? Open()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "device.json");
            if (!File.Exists(path))
            {
                return null;
            }
            var desc = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))!;
            return new HidDfuDevice
            {
                VID = Convert.ToUInt16(desc["VID"], 16),
                PID = Convert.ToUInt16(desc["PID"], 16),
                ProductName = desc["ProductName"],
                FirmwareVersion = sInstalledVersion ?? desc["FirmwareVersion"]
            };
        }

        /// <summary>
        /// Sends the image, then lets the device reboot into it. Gives "" on success, else the reason.
        /// </summary>
        public string Upgrade(string imagePath, HidDfuProgressCallback progress)
        {
            mStop = false;
            if (!File.Exists(imagePath))
            {
                return "Firmware file not found: " + imagePath;
            }
            byte[] image = File.ReadAllBytes(imagePath);
            if (image.Length == 0)
            {
                return "Firmware file is empty: " + imagePath;
            }
            Match match = Regex.Match(Path.GetFileName(imagePath), @"_V(\d+(?:\.\d+)*)\.bin$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return "Firmware file name has no version: " + imagePath;
            }
            for (int sent = 0; sent < image.Length; sent += SEND_CHUNK_SIZE)
            {
                if (mStop)
                {
                    return "Upgrade stopped";
                }
                progress((int)((long)sent * HidDfuAPIConst.PROGRESS_REBOOT_VALUE / image.Length));
                Thread.Sleep(SEND_CHUNK_DELAY);
            }
            for (int value = HidDfuAPIConst.PROGRESS_REBOOT_VALUE; value <= 100; value += 5)
            {
                if (mStop)
                {
                    return "Upgrade stopped";
                }
                progress(value);
                Thread.Sleep(REBOOT_STEP_DELAY);
            }
            sInstalledVersion = match.Groups[1].Value;
            FirmwareVersion = sInstalledVersion;
            return "";
        }

        public void Stop()
        {
            mStop = true;
        }

        /// <summary>
        /// Closing the device ends a running install.
        /// </summary>
        public void Close()
        {
            mStop = true;
        }
    }
}
