namespace SoltaRa.Upgrade.Models
{
    /// <summary>
    /// One entry of the server's firmware list; Url is relative to the env's server URL.
    /// </summary>
    public class UpgradeFirmwareVersionItem
    {
        public string VersionName { get; set; } = "";
        public string UpdateMsg { get; set; } = "";
        public string Url { get; set; } = "";
    }
}
