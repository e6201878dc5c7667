using System;

namespace WelmeVio.Cloud
{
    public static class ObjectLockConfigurationExtensions
    {
        /// <summary>
        /// Retrieves and returns retain until date from settings instance
        /// </summary>
        /// <param name="configuration">Cloud immutability settings instance</param>
        /// <returns>Date/time blob immutability expires</returns>
        public static DateTime GetLockRetainUntilDate(this ObjectLockConfiguration configuration)
        {
            // A retention date is returned only in Compliance mode. Every other mode, and a null
            // configuration, gives DateTime.MinValue.
            return (configuration == null || configuration.LockMode != ObjectLockMode.Compliance ? new DateTime() : configuration.LockRetainUntilDate);
        }
    }
}
