using System;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.HelperApplications
{
    /// <summary>
    /// Helper methods related to RDP remote control
    /// </summary>
    public class RemoteControlHelper
    {
        [LocalizedSetting]
        static string lsNotSupportedInRemoteConsole = "This operation is not supported in remote control mode.";
        [LocalizedSetting]
        static string lsNotYetSupportedInRemoteConsole = "This operation is not supported in remote control mode for this release. It is planned for a future release.";
        
        /// <summary>
        /// An empty string marks the parent name as not yet looked up.
        /// </summary>
        static string ParentProcessName = String.Empty;

        static RemoteControlHelper()
        {
            LocalizedSettings.Load(typeof(RemoteControlHelper));
        }

        /// <summary>
        /// Returns whether we are currently running in an RDP session.
        /// </summary>
        public static bool IsInRemoteMode
        {
            get
            {
                // The lookup runs only while the cached name is empty, so an empty lookup result
                // is retried on every call.
                if (ParentProcessName == String.Empty)
                {
                    ParentProcessName = StartProcess.ParentProcessName();
                }
                // Being started by rdpinit is what counts as a remote session here.
                return ParentProcessName == @"rdpinit";
            }
        }

        /// <summary>
        /// Checks if the local console is being used via RDP and pops up a message that an operation is not supported. 
        /// </summary>
        /// <returns>true if we are being controlled from remote console, otherwise false.</returns>
        public static bool IsInRemoteModeAndPopUpError(bool plannedForFuture)
        {
            // The message box blocks until dismissed; callers should stop the operation when this
            // returns true.
            if (IsInRemoteMode)
            {
                // plannedForFuture only chooses which localized message is shown; the result is
                // the same either way.
                MessageBox.Show(plannedForFuture ? lsNotYetSupportedInRemoteConsole : lsNotSupportedInRemoteConsole, @"PrineRex", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                return true;
            }

            return false;
        }
    }
}
