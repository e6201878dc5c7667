/*
 * Exception carrying a localizable "product is not supported in this configuration" message.
 */
using WelmeVio.Globalization;
using System;

namespace WelmeVio.Licensing
{
    [Serializable]
    public class ProductConfigurationNotSupportedException : ApplicationException
    {
        [LocalizedSetting]
        private static string lsProductConfigurationNotSupported;

        static ProductConfigurationNotSupportedException()
        {
            lsProductConfigurationNotSupported = "Product is not supported in this configuration";
            // The English default is set before Load runs for this type's LocalizedSetting fields.
            LocalizedSettings.Load(typeof(ProductConfigurationNotSupportedException));
        }

        public ProductConfigurationNotSupportedException() : base(lsProductConfigurationNotSupported)
        {
        }
    }
}
