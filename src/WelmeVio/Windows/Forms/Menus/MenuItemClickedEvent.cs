namespace WelmeVio.Windows.Forms.Menus
{
	/// <summary>
	/// Holds the handler type of the MenuItemClicked events, which carry a menu request from a
	/// panel up to the window that acts on it.
	/// </summary>
	public class MenuItemClickedEvent
	{
		public delegate void MenuItemClickedEventHandler(object sender, MenuItemClickedEventArgs args);
	}
}
