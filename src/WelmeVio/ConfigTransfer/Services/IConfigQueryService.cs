/*
 * Read-only view of the imported cloud destination type, plus one configuration object for each
 * destination kind, each typed as its concrete class.
 */
using WelmeVio.Cloud.Imported;
using WelmeVio.ConfigTransfer.Configuration;

namespace WelmeVio.ConfigTransfer.Services
{
    public interface IConfigQueryService
    {
        ImportedCloudDestinationType ImportedCloudDestinationType { get; }

        AmazonConfig AmazonConfig { get; }

        S3CompatibleConfig S3CompatibleConfig { get; }

        AzureConfig AzureConfig { get; }

        WebDAVConfig WebDAVConfig { get; }
    }
}
