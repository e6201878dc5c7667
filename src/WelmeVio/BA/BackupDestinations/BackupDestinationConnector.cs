/*
 * Ties a destination mount to a using block. Connect mounts a BackupDestination through its
 * Actions unless it is already mounted, and copies from the MountResult whether unmounting and
 * deauthentication will be needed. Dispose later undoes only what those two flags ask for. A
 * destination that was already mounted leaves both flags false, so it stays mounted after Dispose.
 * Failures in either direction are logged as warnings rather than thrown.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing.Imaging;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Logging;
using WelmeVio.FileCatalogue;

namespace WelmeVio.BA.BackupDestinations
{
    public class BackupDestinationConnector : IDisposable
    {
        private readonly IBackupDestinationWithDestinationPath _destination;
        /// <summary>
        /// Passed to Mount to ask for a writable mount.
        /// </summary>
        private readonly bool _writeRequired;
        /// <summary>
        /// Set only by Connect from the mount result. It stays false when the destination was
        /// already mounted, which makes Dispose a no-op.
        /// </summary>
        private bool _requiresUnmounting;
        private bool _requiresDeauthentication;

        public BackupDestinationConnector(IBackupDestinationWithDestinationPath destination, bool writeRequired)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            _destination = destination;
            _writeRequired = writeRequired;
        }

        public MountResult Connect()
        {
            //This error would be triggered for NetworkDriveBackupDestination, since it is not derived from BackupDestination (and doesn't have
            //  Actions property).
            var bd = _destination as BackupDestination;
            if (bd == null)
            {
                throw new ArgumentException(string.Format("{0} does not implement {1}", "destination", "BackupDestination"));
            }
            // An existing mount is reused but not taken over. The flags stay false, so Dispose
            // will not unmount something this connector did not mount.
            if (bd.Actions.IsMounted)
            {
                return MountResult.GetSuccessfulResult();
            }

            var result = bd.Actions.Mount(_writeRequired);
            // Copied before the success check, so whatever cleanup the result reports is still
            // done in Dispose when Success is false.
            _requiresDeauthentication = result.RequiresDeauthentication;
            _requiresUnmounting = result.RequiresUnmounting;

            if (!result.Success)
            {
                // A failed mount is logged and handed back to the caller, not thrown.
                EventLog.LogError(ErrorLevel.Warning, "Connect", string.Empty, string.Format("Error mounting destination {0}", _destination.DestinationPath));
            }

            return result;
        }

        public void Dispose()
        {
            // Nothing to undo if Connect was never called, found the destination already mounted,
            // or got a result asking for no cleanup.
            if (!_requiresUnmounting && !_requiresDeauthentication)
            {
                return;
            }
            if (_destination == null)
            {
                return;
            }

            // Declared outside the try so the catch can name the path in its log entry.
            string destinationPath = null;
            // Exceptions from reading the path or unmounting are turned into warnings instead of
            // escaping Dispose.
            try
            {
                // Unmount is called whenever either flag is set; deauthentication travels to it as
                // an option.
                var options = new UnmountOptions { RequiresDeauthentication = _requiresDeauthentication };
                destinationPath = _destination.DestinationPath;
                //This error would be triggered for NetworkDriveBackupDestination, since it is not derived from BackupDestination (and doesn't have
                //  Actions property).
                if (_destination is BackupDestination)
                {
                    var bd = _destination as BackupDestination;
                    var result = bd.Actions.Unmount(options);
                    if (!result.Success)
                    {
                        EventLog.LogError(ErrorLevel.Warning, "Dispose", string.Empty, string.Format("Error unmounting destination {0}", destinationPath));
                    }
                    // Checked separately from Success, so both warnings can be logged for one
                    // unmount.
                    if (result.CbfsUnmountError)
                    {
                        EventLog.LogError(ErrorLevel.Warning, "Dispose", string.Empty, string.Format("Error unmounting CBFS for {0}", destinationPath));
                    }
                }
            }
            catch (Exception ex)
            {
                    EventLog.LogError(ErrorLevel.Warning, "Dispose", string.Empty, string.Format("Exception unmounting destination {0}", destinationPath), ex);
            }
        }
    }
}
