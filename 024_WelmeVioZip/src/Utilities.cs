using System.IO;

namespace WelmeVio.Zip
{
    /// <summary>
    /// Path helpers of the zip engine.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The full path of a file in a directory, with one separator between them.
        /// </summary>
        public static string FormFullPath(string directory, string fileName)
        {
            return Path.Combine(directory ?? string.Empty, fileName);
        }
    }
}
