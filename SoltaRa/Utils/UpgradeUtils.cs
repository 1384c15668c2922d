using System.IO;
using System.Text.RegularExpressions;

namespace SoltaRa.Utils
{
    public static class UpgradeUtils
    {
        /// <summary>
        /// The version in a firmware file name "&lt;Product&gt;_V&lt;version&gt;.bin": "Demo_V1.2.0.bin" gives
        /// "1.2.0". Any other name gives "".
        /// </summary>
        public static string GetVersionName(string fileName)
        {
            Match match = Regex.Match(fileName, @"^.+_V(\d+(?:\.\d+)*)\.bin$", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : "";
        }

        /// <summary>
        /// An existing .bin file named as a firmware file.
        /// </summary>
        public static bool IsLocalFirmwareFile(string path)
        {
            return File.Exists(path) && GetVersionName(Path.GetFileName(path)).Length > 0;
        }
    }
}
