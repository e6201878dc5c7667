namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Result of mounting (making available) a destination.
    /// </summary>
    public class MountResult
    {
        public MountResult() { }

        public bool Success { get; set; }

        /// <summary>
        /// True where the mount opened something (a container, a connection) that Unmount must close.
        /// </summary>
        public bool RequiresUnmounting { get; set; }

        /// <summary>
        /// True where the mount logged on to the destination (a network share it connected) and
        /// the unmount must log off again.
        /// </summary>
        public bool RequiresDeauthentication { get; set; }

        /// <summary>
        /// Why the mount failed, or null.
        /// </summary>
        public string ErrorMessage { get; set; }

        public static MountResult GetSuccessfulResult()
        {
            return new MountResult { Success = true };
        }

        public static MountResult GetErroredResult(string errorMessage)
        {
            return new MountResult { Success = false, ErrorMessage = errorMessage };
        }
    }
}
