/*
 * Outcome of unmounting a destination: a success flag, an authentication result and a separate
 * flag for a Cbfs unmount error. The two static instances are shared objects, so changing their
 * fields affects every caller that returns them.
 */
using System;

namespace WelmeVio.BA.BackupDestinations
{
    public class UnmountResult
    {
        public UnmountResult() { }

        public Boolean Success { get; set; }
        public AuthenticationResult AuthenticationResult { get; set; }
        
        public Boolean CbfsUnmountError { get; set; }

        public static UnmountResult SuccessfulResult = new UnmountResult { Success = true };
        public static UnmountResult ErroredResult = new UnmountResult { Success = false };
    }
}
