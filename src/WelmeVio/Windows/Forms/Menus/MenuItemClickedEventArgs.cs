using System;

namespace WelmeVio.Windows.Forms.Menus
{
	/// <summary>
	/// A menu request: what was chosen (a menu item type, or a menu item's key and the item)
	/// and the data that goes with it.
	/// </summary>
	public class MenuItemClickedEventArgs : EventArgs
	{
		private readonly object menuItemType;
		private readonly string key;
		private readonly object menuItem;
		private readonly object tag;

		public MenuItemClickedEventArgs(object menuItemType, object tag)
		{
			this.menuItemType = menuItemType;
			this.tag = tag;
		}

		public MenuItemClickedEventArgs(string key, object menuItem, object tag)
		{
			this.key = key;
			this.menuItem = menuItem;
			this.tag = tag;
		}

		/// <summary>
		/// The kind of request, for a request raised in code; null for a clicked menu item.
		/// </summary>
		public object MenuItemType
		{
			get { return menuItemType; }
		}

		public string Key
		{
			get { return key; }
		}

		public object MenuItem
		{
			get { return menuItem; }
		}

		public object Tag
		{
			get { return tag; }
		}
	}
}
