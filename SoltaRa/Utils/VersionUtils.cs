/*
 * Gives the assembly's version cut to three parts, or an empty string when the assembly has no
 * version.
 */
namespace SoltaRa.Utils
{
    public static class VersionUtils
    {
        /// <summary>
        /// The program's version, "1.0.0".
        /// </summary>
        public static string GetAppVersion()
        {
            return typeof(VersionUtils).Assembly.GetName().Version?.ToString(3) ?? "";
        }
    }
}
