/*
 * Destination login contract: authenticate, optionally for write access, deauthenticate, and
 * report the current state.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface IAuthentication
	{
		AuthenticationResult Authenticate(bool requireWriteAccess);
		AuthenticationResult Deauthenticate();

		bool IsAuthenticated
		{
			get;
		}
	}
}
