namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Holds one arbitrary object passed to the constructor in a public field.
	/// </summary>
	public class UserDataParameter
	{
		public object UserData;

		public UserDataParameter( object userData )
		{
			UserData = userData;
		}
	}
}
