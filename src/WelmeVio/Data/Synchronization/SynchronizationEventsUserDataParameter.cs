/*
 * Carries one arbitrary user object, stored as given in a public field.
 */
namespace WelmeVio.Data.Synchronization
{
	public class SynchronizationEventsUserDataParameter
	{
		public object UserData;

		public SynchronizationEventsUserDataParameter( object userData )
		{
			UserData = userData;
		}
	}
}
