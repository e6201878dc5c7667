using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Helpers;
using Xunit;

namespace WelmeVio.Tests.FormsTests
{
	public class SettingContainerTests
	{
		/// <summary>
		/// The setting a panel edits: the end point it loads from and saves to.
		/// </summary>
		private class DeleteOldBackupsSetting
		{
			public bool DeleteOldBackups;
		}

		/// <summary>
		/// A setting panel as the destinations write them: a check box loaded from the setting,
		/// saved back to it, and marking the panel changed when the user ticks it.
		/// </summary>
		private class DeleteOldBackupsPanel : SettingContainer, ISaveLoadableEndPoint
		{
			private readonly DeleteOldBackupsSetting setting;
			public readonly CheckBox CheckBox = new CheckBox();

			public DeleteOldBackupsPanel(DeleteOldBackupsSetting setting)
			{
				this.setting = setting;
				Controls.Add(CheckBox);
				CheckBox.CheckedChanged += delegate { HasChanged = true; };
			}

			public override void LoadMe()
			{
				CheckBox.Checked = setting.DeleteOldBackups;
				base.LoadMe();
			}

			public override void SaveMe()
			{
				setting.DeleteOldBackups = CheckBox.Checked;
				base.SaveMe();
			}
		}

		[Fact]
		public void PanelsInAContainerLoadFromAndSaveToTheirSettings()
		{
			var setting = new DeleteOldBackupsSetting { DeleteOldBackups = true };
			var panel = new DeleteOldBackupsPanel(setting);
			var flow = new FlowSettingContainer();
			flow.Add(ExpandableSettingControl.Create(panel, "Trouble-shooting options", true, PositionPriority.Normal, null));

			flow.LoadMe();
			Assert.True(panel.CheckBox.Checked);
			Assert.False(flow.HasChanged);

			panel.CheckBox.Checked = false;
			Assert.True(flow.HasChanged);
			Assert.True(setting.DeleteOldBackups);

			flow.SaveMe();
			Assert.False(setting.DeleteOldBackups);
			Assert.False(flow.HasChanged);
		}

		[Fact]
		public void ContainerShowsPanelsByPriorityAndFoldedPanelsShowOnlyTheirTitle()
		{
			var low = ExpandableSettingControl.Create(new DeleteOldBackupsPanel(new DeleteOldBackupsSetting()) { Height = 80 }, "Low", true, PositionPriority.Low, null);
			var top = ExpandableSettingControl.Create(new DeleteOldBackupsPanel(new DeleteOldBackupsSetting()) { Height = 80 }, "Top", true, PositionPriority.Top, null);
			var flow = new FlowSettingContainer { Width = 400, AllowAutoResize = true };
			flow.Add(low, top);
			flow.PerformLayout();

			Assert.True(top.Top < low.Top);
			Assert.True(low.Height > 80);
			int openHeight = flow.Height;

			low.Expanded = false;
			flow.PerformLayout();

			Assert.True(low.Height < 80);
			Assert.Equal(openHeight - 80, flow.Height);
		}

		[Fact]
		public void SwitchedBannerButtonsPutOkRightOfCancel()
		{
			using (var form = new WelmeVio.Windows.Forms.Components.BannerForm.BannerForm { ButtonSelection = BannerFormType.OKCancel })
			{
				var field = typeof(WelmeVio.Windows.Forms.Components.BannerForm.BannerForm).GetField("okButton", BindingFlags.Instance | BindingFlags.NonPublic);
				var ok = (Control)field.GetValue(form);
				var cancel = (Control)field.DeclaringType.GetField("cancelButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

				form.OKCancelButtonsSwitched = true;
				ok.Parent.PerformLayout();
				Assert.True(ok.Left > cancel.Left);

				form.OKCancelButtonsSwitched = false;
				ok.Parent.PerformLayout();
				Assert.True(ok.Left < cancel.Left);
			}
		}

		[Fact]
		public void GrowOnlyComboBoxKeepsItsWidthForNarrowItems()
		{
			using (var comboBox = new ComboBox { Width = 300 })
			{
				comboBox.Items.AddRange(new object[] { "Guest 1", "Guest 2" });

				Assert.Equal(0, ComboBoxFormatter.ResizeComboBox(comboBox, AutoSizeMode.GrowOnly));
				Assert.Equal(300, comboBox.Width);
			}
		}
	}
}
