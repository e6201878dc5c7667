using WelmeVio.Traverser;

namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Restore Destination class for a Specific Path
    /// </summary>
    public class SpecificPathRestoreDestination : IRestoreDestination
    {
        /// <summary>
        /// Alternate destination path
        /// </summary>
        protected Path alternatePath;

        /// <summary>
        /// Alternate destination path
        /// </summary>
        public Path AlternatePath
        {
            // Read-only to callers. Subclasses set the protected field instead.
            get { return alternatePath; }
        }

        /// <summary>
        /// Gets a value indicating whether [actually restoring].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [actually restoring]; otherwise, <c>false</c>.
        /// </value>
        public bool ActuallyRestoring
        {
            // Always false here, and so also for NullRestoreDestination, which inherits this
            // property.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpecificPathRestoreDestination(Path alternatePath)
        {
            // The path is stored as given.
            this.alternatePath = alternatePath;
        }
    }
}
