/*
 * Delegate signature for handlers notified when the selected server changes.
 */
namespace WelmeVio.BA.Services {
	public delegate void SelectedServerChangedEventHandler(object sender, SelectedServerChangedEventArgs e);
}
