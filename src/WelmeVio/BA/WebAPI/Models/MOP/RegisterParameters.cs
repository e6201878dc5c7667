namespace WelmeVio.BA.WebAPI.Models.MOP
{
    /// <summary>
    /// Request that selects the client id and site id to register with.
    /// </summary>
    public class RegisterParameters
    {
        public int ClientId { get; set; }
        public int SiteId { get; set; }
    }
}
