/*
 * Bundles two paths and a filter, set once in the constructor; the get-only properties keep them
 * unchanged afterward.
 */
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories {
    public class RestoreTask {
        /// <summary>
        /// No argument is checked, so null values are stored as given.
        /// </summary>
        public RestoreTask(Path originalPath, Path restorePath, Filter filter) {
            OriginalPath = originalPath;
            RestorePath = restorePath;
            Filter = filter;
        }
        public Path OriginalPath { get; }
        public Path RestorePath { get; }
        public Filter Filter { get; }
    }
}
