using System.Collections;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Menus;
using Xunit;

namespace WelmeVio.Tests.FormsTests
{
	public class MenuTests
	{
		private class ClickableItem : HeadingDescriptionMenuItem
		{
			public ClickableItem(string heading, string key) : base(heading, "recommended for", key) { }

			public void PerformClick()
			{
				OnClick(System.EventArgs.Empty);
			}
		}

		[Fact]
		public void ClickingAnEntrySelectsItAloneAndReportsItsObject()
		{
			var daily = new ClickableItem("Daily", "0") { Tag = "daily scheme" };
			var weekly = new ClickableItem("Weekly", "1") { Tag = "weekly scheme" };
			var menu = new MenuContainerDynamic { Height = 300 };
			menu.Add(new ArrayList { daily, weekly });
			menu.PerformLayout();
			Assert.True(daily.Top < weekly.Top);

			MenuItemClickedEventArgs clicked = null;
			menu.MenuItemClicked += delegate(object sender, MenuItemClickedEventArgs e) { clicked = e; };
			menu.SelectMenuItem("0");
			Assert.Null(clicked);
			Assert.Same(daily, menu.SelectedMenuItem);

			weekly.PerformClick();
			Assert.Equal("1", clicked.Key);
			Assert.Equal("weekly scheme", clicked.Tag);
			Assert.False(daily.Selected);
			Assert.Same(weekly, menu.SelectedMenuItem);
		}
	}
}
