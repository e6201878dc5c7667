using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Taking ownership of a file or directory the replication cannot reach: the owner becomes
    /// the named account (else the Administrators group), with the take-ownership and restore
    /// privileges on while it is set.
    /// </summary>
    public static class Security
    {
        public class SecurityException : Exception
        {
            public SecurityException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// With clearAcl the old access rules go too, and the new owner gets full control. Any
        /// failure throws a SecurityException.
        /// </summary>
        /// <summary>
        /// Grants the account this process runs as the rights on the directory (and what it holds)
        /// while the action runs on it, then takes that grant away again; rights held before stay.
        /// </summary>
        public static void TemporarilyAllowRightsToPerformAction(Path directory, FileSystemRights rights, Action<Path> action)
        {
            DirectoryInfo info = new DirectoryInfo(directory.LogicalPath);
            FileSystemAccessRule rule = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow);
            DirectorySecurity security = info.GetAccessControl();
            security.AddAccessRule(rule);
            info.SetAccessControl(security);
            try
            {
                action(directory);
            }
            finally
            {
                security = info.GetAccessControl();
                security.RemoveAccessRuleSpecific(rule);
                info.SetAccessControl(security);
            }
        }

        public static void TakeOwnership(Path path, bool clearAcl, string newOwnerName = null)
        {
            try
            {
                IdentityReference owner = string.IsNullOrEmpty(newOwnerName)
                    ? (IdentityReference)new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)
                    : new NTAccount(newOwnerName);
                using (Privilege takeOwnership = new Privilege("SeTakeOwnershipPrivilege"))
                using (Privilege restore = new Privilege("SeRestorePrivilege"))
                {
                    takeOwnership.Enable();
                    restore.Enable();
                    string logicalPath = path.LogicalPath;
                    if (Directory.Exists(logicalPath))
                    {
                        DirectorySecurity security = new DirectorySecurity();
                        security.SetOwner(owner);
                        if (clearAcl)
                        {
                            security.SetAccessRuleProtection(true, false);
                            security.AddAccessRule(new FileSystemAccessRule(owner, FileSystemRights.FullControl,
                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                        }
                        Directory.SetAccessControl(logicalPath, security);
                    }
                    else
                    {
                        FileSecurity security = new FileSecurity();
                        security.SetOwner(owner);
                        if (clearAcl)
                        {
                            security.SetAccessRuleProtection(true, false);
                            security.AddAccessRule(new FileSystemAccessRule(owner, FileSystemRights.FullControl, AccessControlType.Allow));
                        }
                        File.SetAccessControl(logicalPath, security);
                    }
                }
            }
            catch (Exception e)
            {
                throw new SecurityException("Cannot take ownership of " + path, e);
            }
        }
    }
}
