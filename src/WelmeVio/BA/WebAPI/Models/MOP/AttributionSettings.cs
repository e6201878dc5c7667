/*
 * An email address, with a flag showing whether one was requested.
 */
namespace WelmeVio.BA.WebAPI.Models.MOP
{
    public class AttributionSettings
    {
        public string EmailAddress { get; set; }
        public bool EmailAddressRequested { get; set; }
    }
}
