/*
 * Options for a destination check, naming the job that the check concerns.
 */
namespace WelmeVio.BA.WebAPI.Models.Destinations
{
    public class DestinationCheckOptions
    {
        public string JobId { get; set; }
    }
}
