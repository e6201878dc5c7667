/*
 * Request that names a new site and gives the client id it belongs to.
 */
namespace WelmeVio.BA.WebAPI.Models.MOP
{
    public class AddSiteParameters
    {
        public string SiteName { get; set; }
        public int ClientId { get; set; }
    }
}
