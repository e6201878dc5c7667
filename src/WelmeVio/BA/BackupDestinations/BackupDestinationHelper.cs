using System;
using System.Security.Cryptography;
using System.Security.Principal;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.HyperV;
using WelmeVio.Logging;
using WelmeVio.Security.UserRights;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Path building and access changes for destination folders.
    /// </summary>
    public static class BackupDestinationHelper
    {
        /// <summary>
        /// Get the 'sub' path used to access our data for a particular machine and job
        /// </summary>
        public static Path GetMachineNameJobKeySubPath(IMachineNameJobKey machineNameJobKey)
        {
            if (machineNameJobKey == null)
            {
                throw new ArgumentNullException("machineNameJobKey");
            }
            if (string.IsNullOrEmpty(machineNameJobKey.MachineName))
            {
                throw new ArgumentException("MachineName");
            }
            if (string.IsNullOrEmpty(machineNameJobKey.JobKey))
            {
                throw new ArgumentException("JobKey");
            }
            // The unassigned placeholder key is rejected so data is never placed under it.
            if (machineNameJobKey.JobKey == BackupJob.UNASSIGNED_JOB_KEY)
            {
                throw new InvalidOperationException("JobKey is unassigned");
            }
            // Example: machine "PC1" and job key "J7" give the relative path PC1/J7.
            return Path.EmptyRelative / (Path.Component)machineNameJobKey.MachineName / (Path.Component)machineNameJobKey.JobKey;
        }
        public static void UpdateDestinationSecuritySettings(WelmeVio.FileCatalogue.FileCatalogue catalogue, bool mounting)
        {
            // A null catalogue, no destination, or an inner destination without security fixup
            // gives null, which leads to no change.
            var dest = catalogue?.BackupDestination?.InnerDestination as INeedFixupForSecurity;
            UpdateDestinationSecuritySettings(dest, (IMachineNameJobKey)catalogue, mounting);
        }
        /// <summary>
        /// Recallibrates any security settings the backup destination may need
        /// (ie, for Hyper-V backups, On Mount, the security permissions on the path
        /// may need to include the 'Everyone' group in order to work properly
        /// </summary>
        public static void UpdateDestinationSecuritySettings(this INeedFixupForSecurity dest, bool mounting)
        {
            UpdateDestinationSecuritySettings(dest, null, mounting);
        }
        /// <summary>
        /// Recallibrates any security settings the backup destination may need
        /// (ie, for Hyper-V backups, On Mount, the security permissions on the path
        /// may need to include the 'Everyone' group in order to work properly
        /// </summary>
        public static void UpdateDestinationSecuritySettings(INeedFixupForSecurity dest, IMachineNameJobKey machineNameJobKey, bool mounting)
        {
            // Changes access only when the destination needs a fixup and the grant-to-Everyone
            // option is enabled.
            if (dest == null || !dest.IsFixupForSecurityRequired || !dest.IsGrantFullControlToEveryoneEnabled)
            {
                return;
            }
            var subPath = dest.GetPathToFixupSecurity();
            if (machineNameJobKey != null)
            {
                // With a job key, the change is limited to that machine and job subfolder rather
                // than the whole fixup path.
                subPath = subPath.ApplyRelative(GetMachineNameJobKeySubPath(machineNameJobKey));
            }
            UpdateDestinationSecuritySettings(subPath.NormalPath, mounting);
        }

        private static void UpdateDestinationSecuritySettings(string path, bool mounting)
        {
            // Mounting grants the Everyone group full control, and unmounting removes all of its
            // access, so the two calls need to be paired.
            if (mounting)
            {
                HyperVHelper.GrantFullControl(path, GrantUserRights.EveryoneGroupName);
            }
            else
            {
                HyperVHelper.RemoveAllAccess(path, GrantUserRights.EveryoneGroupName);
            }
        }
    }
}
