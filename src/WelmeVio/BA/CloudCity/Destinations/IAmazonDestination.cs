/*
 * Defines a contract requiring a readable and writable AWS region string.
 */
namespace WelmeVio.BA.CloudCity.Destinations
{
    public interface IAmazonDestination
    {
        string AwsRegion { get; set; }
    }
}
