/*
 * Declares one contract: implementers expose a MenuItemClicked event using MenuItemClickedEvent's
 * handler delegate.
 */
using WelmeVio.Windows.Forms.Menus;

namespace WelmeVio.Windows.Forms.Components
{
	public interface IMenuItemContainer
	{
		event MenuItemClickedEvent.MenuItemClickedEventHandler MenuItemClicked;
	}
}
