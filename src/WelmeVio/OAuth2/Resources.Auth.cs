namespace WelmeVio.Properties
{
	/// <summary>
	/// The pages the sign-in listener (AuthHttpServer) answers the browser with once the OAuth2
	/// redirect comes back. The resource files are not in the tree, so each is a plain page that
	/// says the outcome.
	/// </summary>
	internal partial class Resources
	{
		internal static string auth_success_template
		{
			get { return "<html><head><title>Sign-in complete</title></head><body><p>You are signed in. You can close this window and go back to the program.</p></body></html>"; }
		}

		internal static string auth_error_template
		{
			get { return "<html><head><title>Sign-in failed</title></head><body><p>The sign-in did not succeed. Close this window and try again from the program.</p></body></html>"; }
		}
	}
}
