/*
 * Destination kinds an imported cloud configuration may name, including None.
 */
namespace WelmeVio.Cloud.Imported
{
    public enum ImportedCloudDestinationType
    {
        None, Amazon, Azure, WebDAV, S3Compatible
    }
}
