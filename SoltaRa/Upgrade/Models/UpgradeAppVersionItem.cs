namespace SoltaRa.Upgrade.Models
{
    /// <summary>
    /// The server's app/version.json; Url (the .zip package) is relative to the env's server URL.
    /// </summary>
    public class UpgradeAppVersionItem
    {
        public string VersionName { get; set; } = "";
        public string UpdateMsg { get; set; } = "";
        public string Url { get; set; } = "";
    }
}
