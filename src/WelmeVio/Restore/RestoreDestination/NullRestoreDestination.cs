using WelmeVio.Traverser;

namespace WelmeVio.Restore.RestoreDestination
{
    /// <summary>
    /// Restore Destination class for Null device
    /// </summary>
    public class NullRestoreDestination : SpecificPathRestoreDestination
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NullRestoreDestination()
            : base(Path.FromString("NUL"))
        {
        }
    }
}
