/*
 * Subclass of ServiceStack's CredentialsAuthProvider that adds nothing and behaves exactly like
 * its base class.
 */
namespace WelmeVio.BA.WebServices.Security
{
    // This is here in case we want to customise the CredentialsAuthProvider for BA, but we don't at the moment
    public class BACredentialsAuthProvider : ServiceStack.ServiceInterface.Auth.CredentialsAuthProvider
    {
        public BACredentialsAuthProvider()
        {
        }
    }
}
