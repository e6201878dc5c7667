/*
 * Raises UIControlChanged with a property name and value; the event's delegate is declared
 * alongside.
 */
namespace WelmeVio.BA.BackupDestinations
{
	public interface INotifyUIControlChanged
	{
		event UIControlChangedEventHandler UIControlChanged;
		void FireUIControlChanged(string propertyName, object propertyValue);
	}

	public delegate void UIControlChangedEventHandler(object sender, UIControlChangedEventArgs e);
}
