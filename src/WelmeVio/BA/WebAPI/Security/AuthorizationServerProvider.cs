using Microsoft.Owin.Security.OAuth;

namespace WelmeVio.BA.WebAPI.Security
{
    /// <summary>
    /// The provider of the Web API's OAuth authorization server; requests are authorized by
    /// AuthorizationFilter from the Windows identity the listener authenticates.
    /// </summary>
    public class AuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
    }
}
