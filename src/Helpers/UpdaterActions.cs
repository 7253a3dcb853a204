/*
 * Names the actions an update can perform, plus an Unknown value.
 */
namespace Updater.Helpers
{
    public enum UpdaterActions
    {
        AddFile, RemoveFile, UpdateFramework, RunMsi, RunExe, Unknown
    }
}
