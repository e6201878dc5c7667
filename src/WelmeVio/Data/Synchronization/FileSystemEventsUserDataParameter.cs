/*
 * Wraps one caller-supplied object in a public field set by the constructor.
 */
namespace WelmeVio.Data.Synchronization
{
	public class FileSystemEventsUserDataParameter
	{
		public object UserData;

		public FileSystemEventsUserDataParameter( object userData )
		{
			UserData = userData;
		}
	}
}
