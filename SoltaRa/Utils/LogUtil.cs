using SoltaRa.Config;
using System;
using System.IO;

namespace SoltaRa.Utils
{
    public static class LogUtil
    {
        private static readonly string LOG_FILE_PATH = Path.Combine(AppContext.BaseDirectory, "SoltaRa.log");
        private static readonly object sLock = new object();

        /// <summary>
        /// Writes a timed line to the console, and to SoltaRa.log beside the program when the
        /// settings switch the log on.
        /// </summary>
        public static void Info(string tag, string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + tag + ": " + msg;
            Console.WriteLine(line);
            if (ConfigManager.Instance.IsLogEnable())
            {
                lock (sLock)
                {
                    File.AppendAllText(LOG_FILE_PATH, line + Environment.NewLine);
                }
            }
        }
    }
}
