/*
 * Stages that FileUpdateManager.Install reports, in the order they occur.
 */
namespace FendeVel.Managers;

public enum FileUpdateStatus
{
    Start,
    ParamError,
    Updating,
    UpdateSuccess,
    Finish,
    Exit
}
