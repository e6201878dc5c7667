namespace WelmeVio.Cloud
{
    public static class ICanGetCloudImmutabilitySettingsExtensions
    {
        /// <summary>
        /// Returns true if blob is immutable according to immutability setting
        /// </summary>
        /// <param name="immutabilitySettings">Immutability settings instance</param>
        /// <returns>Boolean indicator blob is immutable</returns>
        public static bool IsImmutabilityEnabled(this ICanGetCloudImmutabilitySettings immutabilitySettings)
        {
            // A null settings instance is treated as immutability disabled.
            if (immutabilitySettings == null)
                return false;
            return immutabilitySettings.IsImmutabilityEnabled;
        }
    }
}
