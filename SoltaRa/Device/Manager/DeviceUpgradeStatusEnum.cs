/*
 * Stages one device firmware upgrade reports, ending always with Finish.
 */
namespace Device.Manager
{
    public enum DeviceUpgradeStatusEnum
    {
        Start,
        Upgrading,
        Success,
        Failed,
        Finish
    }
}
