/*
 * Pairs the destination to be checked with the options for the check.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class DestinationCheckRequest
    {
        public BackupDestination Destination { get; set; }
        public DestinationCheckOptions Options { get; set; }
    }
}
