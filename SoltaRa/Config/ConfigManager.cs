/*
 * Loads config.json from the program folder once, when Instance is first used. It then answers
 * questions about env, logging, test mode and local upgrade. The two setters change the in-memory
 * data under a lock on it and rewrite the whole file. GetServerUrl looks up the current env in
 * ServerUrls, so the file must hold a URL for that env.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace SoltaRa.Config
{
    /// <summary>
    /// The settings in config.json beside the program, written back when a value changes.
    /// </summary>
    public class ConfigManager
    {
        private static readonly string CONFIG_FILE_PATH = Path.Combine(AppContext.BaseDirectory, "config.json");

        public static ConfigManager Instance { get; } = new ConfigManager();

        private readonly ConfigData mConfig;

        private ConfigManager()
        {
            // A missing or malformed file throws here, so Instance cannot be created. A file
            // holding only JSON null gives the defaults.
            mConfig = JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(CONFIG_FILE_PATH)) ?? new ConfigData();
        }

        public bool IsEnvTest()
        {
            // The compare is exact and case-sensitive, so "Test" counts as neither test nor pre.
            return mConfig.Env == "test";
        }

        public bool IsEnvPre()
        {
            return mConfig.Env == "pre";
        }

        public bool IsLogEnable()
        {
            return mConfig.LogEnable;
        }

        public bool IsTestModeEnable()
        {
            return mConfig.TestModeEnable;
        }

        public bool IsLocalUpgradeEnable()
        {
            return mConfig.LocalUpgradeEnable;
        }

        public void SetLocalUpgradeEnable(bool enable)
        {
            // The lock keeps two writers from changing the data and writing the file at the same
            // moment.
            lock (mConfig)
            {
                mConfig.LocalUpgradeEnable = enable;
                Save();
            }
        }

        /// <summary>
        /// The update server's base URL for the current env.
        /// </summary>
        public string GetServerUrl()
        {
            // Throws KeyNotFoundException when ServerUrls has no entry for Env, for example the
            // default "release".
            return mConfig.ServerUrls[mConfig.Env];
        }

        public void AddProductVersionHistory(string vid, string pid, string versionName)
        {
            lock (mConfig)
            {
                var item = new ProductVersionHistoryItem { VID = vid, PID = pid, VersionName = versionName };
                // ProductVersionHistoryItem is a record, so Contains compares all three values.
                // Adding the same version twice neither adds an entry nor rewrites the file.
                if (!mConfig.ProductVersionHistory.Contains(item))
                {
                    mConfig.ProductVersionHistory.Add(item);
                    Save();
                }
            }
        }

        private void Save()
        {
            // Serializes every field, so a change to one value also writes back all the others as
            // they are held in memory.
            File.WriteAllText(CONFIG_FILE_PATH, JsonSerializer.Serialize(mConfig, new JsonSerializerOptions { WriteIndented = true }));
        }

        private class ConfigData
        {
            /// <summary>
            /// Defaults used for any field the file leaves out.
            /// </summary>
            public string Env { get; set; } = "release";
            public Dictionary<string, string> ServerUrls { get; set; } = new Dictionary<string, string>();
            public bool LogEnable { get; set; }
            public bool TestModeEnable { get; set; }
            public bool LocalUpgradeEnable { get; set; }
            public List<ProductVersionHistoryItem> ProductVersionHistory { get; set; } = new List<ProductVersionHistoryItem>();
        }

        private record ProductVersionHistoryItem
        {
            public string VID { get; set; } = "";
            public string PID { get; set; } = "";
            public string VersionName { get; set; } = "";
        }
    }
}
