/*
 * Describes a check that runs against a Restorer and returns a Result, with its CheckType and a
 * result message.
 */
using WelmeVio.Restore;

namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
    public interface IRestoreCheck
    {
        Reporting.Result PerformCheck(Restorer restorer);

        CheckType CheckType { get; }

        string ResultMessage { get; }
    }
}
