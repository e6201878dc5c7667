using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms.Menus
{
	/// <summary>
	/// A menu whose entries are given at run time: controls that are IMenuItems, stacked in the
	/// order added (or newest first), at most MaxItems of them (0 for no limit). Clicking an
	/// entry selects it and raises MenuItemClicked with its key, the entry and its Tag;
	/// SelectMenuItem selects one from code without raising it.
	/// </summary>
	public class MenuContainerDynamic : Panel
	{
		private readonly List<Control> items = new List<Control>();
		private DockStyle dockDirection = DockStyle.Top;

		public event MenuItemClickedEvent.MenuItemClickedEventHandler MenuItemClicked;

		/// <summary>
		/// Where the entries stack: from the top or from the bottom.
		/// </summary>
		[DefaultValue(DockStyle.Top)]
		public DockStyle DockDirection
		{
			get { return dockDirection; }
			set
			{
				dockDirection = value;
				foreach (Control item in items)
					item.Dock = value;
			}
		}

		[DefaultValue(0)]
		public int MaxItems { get; set; }

		[DefaultValue(false)]
		public bool NewItemsAppearAtTop { get; set; }

		/// <summary>
		/// True when the entries need more height than the menu shows.
		/// </summary>
		[DefaultValue(false)]
		public bool IsMenuOverflowing { get; set; }

		[Browsable(false)]
		public IMenuItem SelectedMenuItem
		{
			get
			{
				foreach (Control item in items)
				{
					IMenuItem menuItem = (IMenuItem)item;
					if (menuItem.Selected)
						return menuItem;
				}
				return null;
			}
		}

		public void Add(ICollection menuItems)
		{
			SuspendLayout();
			foreach (object menuItem in menuItems)
				Add((IMenuItem)menuItem);
			ResumeLayout(true);
		}

		public void Add(IMenuItem menuItem)
		{
			Control item = (Control)menuItem;
			item.Dock = dockDirection;
			item.Click += new EventHandler(this.Item_Click);
			items.Add(item);
			Controls.Add(item);
			// Docked entries stack in reverse z-order: bringing an entry to the front puts it
			// after the ones already there.
			if (!NewItemsAppearAtTop)
				item.BringToFront();
			if (MaxItems > 0 && items.Count > MaxItems)
				Remove(items[0]);
		}

		public void Clear()
		{
			SuspendLayout();
			foreach (Control item in items.ToArray())
				Remove(item);
			ResumeLayout(true);
		}

		private void Remove(Control item)
		{
			item.Click -= new EventHandler(this.Item_Click);
			items.Remove(item);
			Controls.Remove(item);
		}

		/// <summary>
		/// Selects the entry with the key, and no other.
		/// </summary>
		public void SelectMenuItem(string key)
		{
			foreach (Control item in items)
			{
				IMenuItem menuItem = (IMenuItem)item;
				menuItem.Selected = menuItem.Key == key;
				item.TabStop = menuItem.Selected;
			}
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			int height = 0;
			foreach (Control item in items)
				height += item.Height;
			IsMenuOverflowing = height > ClientSize.Height;
		}

		private void Item_Click(object sender, EventArgs e)
		{
			IMenuItem menuItem = (IMenuItem)sender;
			SelectMenuItem(menuItem.Key);
			if (MenuItemClicked != null)
				MenuItemClicked(sender, new MenuItemClickedEventArgs(menuItem.Key, menuItem, menuItem.Tag));
		}
	}
}
