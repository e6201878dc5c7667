namespace WelmeVio.Cloud
{
    /// <summary>
    /// ICloudFileProviderAsync decorator that wraps provider containers with limiter decorator.
    /// </summary>
    public class CloudFileProviderWithLimiter : DecoratedProvider
    {
        private readonly CloudLimiterSettings _limiterSettings;

        /// <summary>
        /// Creates and initializes CloudFileProviderWithLimiter class instance.
        /// </summary>
        public CloudFileProviderWithLimiter(ICloudFileProviderAsync provider, CloudLimiterSettings limiterSettings)
            : base(provider)
        {
            _limiterSettings = limiterSettings;
        }

        /// <summary>
        /// Decorates container with ICloudFileContainerAsync decorator.
        /// </summary>
        protected override ICloudFileContainerAsync DecorateContainer(ICloudFileContainerAsync container)
        {
            // A null container passes through as null, so callers still see a missing container
            // rather than a wrapper around nothing.
            if (container == null)
            {
                return null;
            }
            // The limiter wraps each container as it is handed out, so every container from this
            // provider shares the same limiter settings instance.
            return new CloudFileContainerWithLimiter(container, _limiterSettings);
        }
    }
}
