/*
 * Returns the file name part of a path.
 */
using System.IO;

namespace SoltaRa.Utils
{
    public static class FileUtils
    {
        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }
    }
}
