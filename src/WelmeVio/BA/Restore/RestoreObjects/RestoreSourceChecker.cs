/*
 * Groups two static checks a caller can run before restoring. One takes a restore object's source
 * together with its Restorer, and the other takes a single traverser selection. Neither keeps
 * state, so calls need no instance and no particular order.
 */
using WelmeVio.Core;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using WelmeVio.BA.Images;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.Traverser.BackupSelections;

namespace WelmeVio.BA.Restore.RestoreObjects
{
    /// <summary>
    /// Has only static members, so it is used without creating an instance.
    /// </summary>
    public class RestoreSourceChecker
    {
        public static RestoreSourceCheckType CheckSource(ISingleBackupRestoreObject restoreObject, Restorer restorer)
        {
            // Always reports success; the arguments are not examined.
            return RestoreSourceCheckType.Success;
        }

        public static RestoreSourceCheckType CheckSelection(IRestoreObject rObj, ITraverserSelection selection)
        {
            // Always reports Unknown regardless of the selection.
            return RestoreSourceCheckType.Unknown;
        }        
    }
}
