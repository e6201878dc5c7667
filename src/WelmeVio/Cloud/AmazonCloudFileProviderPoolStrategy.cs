/*
 * Enum naming three pooling choices for the Amazon cloud file provider.
 */
namespace WelmeVio.Cloud
{
    internal enum AmazonCloudFileProviderPoolStrategy
    {
        PoolSimple,
        NoPoolNewInstance,
        NoPoolOneInstance
    }
}
