/*
 * Holds the default English display texts for each cloud destination kind, three per kind: a UI
 * name, a short description and a long description. Every field carries LocalizedSetting. The
 * static constructor loads localized values for the class, so the destinations' UI_Name and
 * description properties return whatever the load leaves in these fields.
 */
using WelmeVio.Globalization;
using WelmeVio.Software;

namespace WelmeVio.BA.CloudCity.Destinations
{
    static class CloudDestinationStrings
    {
        [LocalizedSetting]
        internal static string lsAmazonS3Destination_UI_Name = "Amazon S3 Bucket";
        [LocalizedSetting]
        internal static string lsAmazonS3Destination_UI_DescriptionShort = "Amazon S3";
        [LocalizedSetting]
        internal static string lsAmazonS3Destination_UI_DescriptionLong = "Amazon S3 Bucket";

        [LocalizedSetting]
        internal static string lsAmazonS3CompatibleDestination_UI_Name = "S3 Compatible Bucket";
        [LocalizedSetting]
        internal static string lsAmazonS3CompatibleDestination_UI_DescriptionShort = "S3 Compatible";
        [LocalizedSetting]
        internal static string lsAmazonS3CompatibleDestination_UI_DescriptionLong = "S3 Compatible Bucket";
        
        [LocalizedSetting]
        internal static string lsAzureBlobStorage_UI_Name = "Azure container";
        [LocalizedSetting]
        internal static string lsAzureBlobStorage_UI_DescriptionShort = "Microsoft Azure Blob Storage";
        [LocalizedSetting]
        internal static string lsAzureBlobStorage_UI_DescriptionLong = "Azure Blob Storage container";

        [LocalizedSetting]
        internal static string lsWebDAV_UI_Name = "WebDAV container";
        /// <summary>
        /// The embedded newline splits this short description over two lines wherever the text is
        /// shown.
        /// </summary>
        [LocalizedSetting]
        internal static string lsWebDAV_UI_DescriptionShort = "WebDAV\n(Public or Private)";
        [LocalizedSetting]
        internal static string lsWebDAV_UI_DescriptionLong = "WebDAV container";

        [LocalizedSetting]
        internal static string lsLocalDirectory_UI_Name = "Local directory container";
        [LocalizedSetting]
        internal static string lsLocalDirectory_UI_DescriptionShort = "Local directory";
        [LocalizedSetting]
        internal static string lsLocalDirectory_UI_DescriptionLong = "Local directory container";

        [LocalizedSetting]
        internal static string lsRackspaceCloudFiles_UI_Name = "Rackspace Cloud Files container";
        [LocalizedSetting]
        internal static string lsRackspaceCloudFiles_UI_DescriptionShort = "Rackspace Cloud Files";
        [LocalizedSetting]
        internal static string lsRackspaceCloudFiles_UI_DescriptionLong = "Rackspace Cloud Files container";
        
        /// <summary>
        /// The language runs a static constructor before the first access to any field, so readers
        /// see the values as they stand after the load has run.
        /// </summary>
        static CloudDestinationStrings()
        {
            LocalizedSettings.Load(typeof(CloudDestinationStrings));
        }
    }
}
