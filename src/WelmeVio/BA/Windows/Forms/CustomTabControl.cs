using System;
using System.Windows.Forms;

namespace WelmeVio.Windows.Forms
{
	public class TabSelectedEventArgs : EventArgs
	{
		private readonly string tabName;

		public TabSelectedEventArgs(string tabName)
		{
			this.tabName = tabName;
		}

		public string TabName
		{
			get { return tabName; }
		}
	}

	/// <summary>
	/// Tabs that each hold one control, found by their caption. A control that is an ILazyControl
	/// is initialized when its tab is first shown; the help link is the shown control's own where
	/// it has one.
	/// </summary>
	public class CustomTabControl : UserControl, IHaveHelpLink
	{
		private readonly TabControl tabControl = new TabControl();
		private string helpLink;
		private bool scrollLocked;

		public event EventHandler<TabSelectedEventArgs> TabChanged;

		public CustomTabControl()
		{
			tabControl.Dock = DockStyle.Fill;
			tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
			Controls.Add(tabControl);
		}

		public bool ScrollLocked
		{
			get { return scrollLocked; }
			set
			{
				scrollLocked = value;
				foreach (TabPage page in tabControl.TabPages)
					page.AutoScroll = !scrollLocked;
			}
		}

		public string HelpLink
		{
			get
			{
				TabPage page = tabControl.SelectedTab;
				IHaveHelpLink shown = page != null && page.Controls.Count > 0 ? page.Controls[0] as IHaveHelpLink : null;
				return shown != null && !string.IsNullOrEmpty(shown.HelpLink) ? shown.HelpLink : helpLink;
			}
			set { helpLink = value; }
		}

		public void AddControl(Control control, string name)
		{
			TabPage page = new TabPage(name);
			page.Name = name;
			page.AutoScroll = !scrollLocked;
			control.Dock = DockStyle.Fill;
			page.Controls.Add(control);
			tabControl.TabPages.Add(page);
			if (tabControl.TabPages.Count == 1)
				InitializeLazy(page);
		}

		public void SelectTab(string name)
		{
			foreach (TabPage page in tabControl.TabPages)
			{
				if (page.Text == name)
				{
					tabControl.SelectedTab = page;
					return;
				}
			}
		}

		private static void InitializeLazy(TabPage page)
		{
			ILazyControl lazy = page.Controls.Count > 0 ? page.Controls[0] as ILazyControl : null;
			if (lazy != null && page.Tag == null)
			{
				page.Tag = lazy;
				lazy.Initialize();
			}
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			TabPage page = tabControl.SelectedTab;
			if (page == null)
				return;
			InitializeLazy(page);
			if (TabChanged != null)
				TabChanged(this, new TabSelectedEventArgs(page.Text));
		}
	}
}
