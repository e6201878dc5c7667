/*
 * Loads a Ralledex container folder for restore. Load looks for the Ralledex marker file in the
 * folder and its file system subfolder, mounts the container on the last free drive letter, first
 * with an empty password and then with one asked from the user, and returns that drive root as the
 * only catalogue location. The found path is kept in _containerPath, which Unload uses to detach
 * the file system again.
 */
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Restore.CapabilitiesManagement;
using WelmeVio.Ralledex;
using WelmeVio.Text;
using WelmeVio.WMI;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelmeVio.RalledexDestination
{
    #region LoaderCapabilities

    /// <summary>
    /// Loads a Ralledex container for restore and exposes its mounted volume as a catalogue
    /// location.
    /// </summary>
    public class RalledexLoaderCapability : DataContainerLoaderCapability
    {
        public RalledexLoaderCapability() { }

        protected override bool Load(string containerFolder, out IEnumerable<string> catalogueLocations, Func<string, string> passwordRequest)
        {
            bool result = false;
            List<string> locations = new List<string>();
            catalogueLocations = locations;
            // Cleared first so that a failed or repeated Load never leaves an earlier container
            // path behind for Unload.
            this._containerPath = string.Empty;
            try
            {
                containerFolder = WelmeVio.IO.PathHandler.RemoveTrailingDirectorySeparator(containerFolder);
                if (WelmeVio.IO.PathHandler.DirectoryExists(containerFolder))
                {
                    // The marker file is looked for first in the folder itself, then in its
                    // Ralledex file system subfolder. The first match becomes the container path.
                    foreach (string path in new string[] { containerFolder, Path.Combine(containerFolder, RalledexDestination.RalledexFileSystemFolder) })
                    {
                        if (WelmeVio.IO.PathHandler.FileExists(Path.Combine(path, RalledexDestination.RalledexMarkerFilename)))
                        {
                            this._containerPath = path;
                            break;
                        }
                    }
                }

                if (!this._containerPath.IsNullOrWhiteSpace())
                {
                    string pwd = "";
                    // The mount point is a drive root such as "Z:\" when Z is the last free
                    // letter.
                    string mountPoint = WmiWin32Volume.GetLastAvailableDriveLetter() + ":\\";
                    bool invalidPassword = false;
                    //1. Try mounting with an empty password
                    result = RalledexDestinationHelper.Default.Mount(this._containerPath, pwd, ref mountPoint, out invalidPassword);
                    // The password dialogue is shown only when the empty password was rejected as
                    // invalid, and only if a callback was supplied; other failures are not
                    // retried.
                    if (!result && invalidPassword && passwordRequest != null)
                    {
                        //2. Call a password dialogue
                        pwd = passwordRequest(this._containerPath);
                        if (!pwd.IsNullOrEmpty())
                        {
                            result = RalledexDestinationHelper.Default.Mount(this._containerPath, pwd, ref mountPoint);
                        }
                    }

                    if (result)
                    {
                        locations.Add(mountPoint);
                    }
                    else
                    {
                        // Detaches whatever the failed mount attempts left attached; if this
                        // throws, the catch below logs it.
                        RalledexDestinationHelper.Default.DetachFileSystem(this._containerPath);
                    }
                }
            }
            catch (Exception exc)
            {
                // Each exception in the inner chain is written to the alternate log on its own,
                // and Load then returns false.
                for(Exception ex = exc; ex != null; ex = ex.InnerException)
                {
                    EventLog.AlternateLog("RestoreConsole", ex.Message + "\nStack trace:\n " + ex.StackTrace);
                }
            }
            if (!result)
            {
                this._containerPath = string.Empty;
            }

            return result;
        }

        protected override void Unload()
        {
            base.Unload();
            try
            {
                // Exceptions from the detach are logged and not passed on, so unloading always
                // completes.
                RalledexDestinationHelper.Default.DetachFileSystem(this._containerPath);
            }
            catch (Exception exc)
            {
                RalledexDestinationHelper.Default.LogUnhandledException("", exc);
            }
        }
    }

    #endregion
}
