using System;

namespace WelmeVio.RecoverAssist
{
    /// <summary>
    /// Event data for one build progress report; Progress and Total count stages, so Progress/Total
    /// is the completed fraction.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public String Status { get; private set; }  // Text status information for the current stage of the build
        public int Progress { get; private set; }   // Number of stages that have been progressed through
        public int Total { get; private set; }      // Total number of stages that will run in the build
        public BuildTargetType Target { get; set; } // Target type for the media being created
        public String Path { get; set; }            // Target path for the media being created

        public ProgressEventArgs(int progress, int total, String status, 
            BuildTargetType target, String path)
        {
            Progress = progress;
            Total = total;
            Status = status;
            Target = target;
            Path = path;
        }
        /// <summary>
        /// The native progress callback passes no target details, so this overload leaves Target as
        /// None and Path as an empty string.
        /// </summary>
        public ProgressEventArgs(int progress, int total, String status)
            : this(progress, total, status, BuildTargetType.None, String.Empty)
        {
        }
    }
}
