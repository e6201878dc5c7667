/*
 * User name and password sent with the authorize call.
 */
namespace WelmeVio.BA.WebAPI.Models.MOP
{
    public class AuthorizeParameters
    {
        public string User { get; set; }
        public string Pass { get; set; }
    }
}
