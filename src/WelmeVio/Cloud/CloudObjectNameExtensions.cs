namespace WelmeVio.Cloud
{
    /// <summary>
    /// Contains extensions for CloudObjectName struct.
    /// </summary>
    internal static class CloudObjectNameExtensions
    {
        /// <summary>
        /// Returns true if the instance is default.
        /// </summary>
        public static bool IsDefault(this CloudObjectName objectName)
        {
            // This uses Equals, so a value whose name is null or empty counts as default.
            return objectName == CloudObjectName.Default;
        }
    }
}
