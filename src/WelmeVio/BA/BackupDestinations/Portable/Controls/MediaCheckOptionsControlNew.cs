using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls
{
	/// <summary>
	/// Edits a portable destination's media check options: whether media are managed, and what a
	/// backup does on a wrong or an unrecognized medium.
	/// </summary>
	public class MediaCheckOptionsControlNew : SettingContainer
	{
		[LocalizedSetting]
		public static string lsTitle = "Media check options";

		[LocalizedSetting]
		static string lsManageMedia = "Check that the right medium is inserted";

		[LocalizedSetting]
		static string lsWrongMedia = "If the wrong medium is inserted:";

		[LocalizedSetting]
		static string lsUnrecognizedMedia = "If an unrecognized medium is inserted:";

		static MediaCheckOptionsControlNew()
		{
			LocalizedSettings.Load(typeof(MediaCheckOptionsControlNew));
		}

		private readonly MediaCheckOptions options;
		private readonly CheckBox chkManageMedia = new CheckBox();
		private readonly ComboBox cboWrongMedia = new ComboBox();
		private readonly ComboBox cboUnrecognizedMedia = new ComboBox();

		public MediaCheckOptionsControlNew(MediaCheckOptions options)
		{
			if (options == null) throw new ArgumentNullException("options");
			this.options = options;

			TableLayoutPanel table = new TableLayoutPanel();
			table.ColumnCount = 2;
			table.RowCount = 3;
			table.AutoSize = true;
			table.Dock = DockStyle.Top;

			chkManageMedia.Text = lsManageMedia;
			chkManageMedia.AutoSize = true;
			table.Controls.Add(chkManageMedia, 0, 0);
			table.SetColumnSpan(chkManageMedia, 2);

			AddActionRow(table, 1, lsWrongMedia, cboWrongMedia);
			AddActionRow(table, 2, lsUnrecognizedMedia, cboUnrecognizedMedia);

			Controls.Add(table);
			Height = table.PreferredSize.Height;

			chkManageMedia.CheckedChanged += delegate
			{
				cboWrongMedia.Enabled = cboUnrecognizedMedia.Enabled = chkManageMedia.Checked;
				HasChanged = true;
			};
			cboWrongMedia.SelectedIndexChanged += delegate { HasChanged = true; };
			cboUnrecognizedMedia.SelectedIndexChanged += delegate { HasChanged = true; };
		}

		private static void AddActionRow(TableLayoutPanel table, int row, string text, ComboBox combo)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			table.Controls.Add(label, 0, row);

			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Width = 220;
			foreach (MediaCheckAction action in Enum.GetValues(typeof(MediaCheckAction)))
			{
				combo.Items.Add(LocalizedEnums.ToString(action));
			}
			table.Controls.Add(combo, 1, row);
		}

		public ExpandableSettingControl ToExpandableControl(string helpLink)
		{
			return ExpandableSettingControl.Create(this, lsTitle, true, PositionPriority.Normal, helpLink);
		}

		public override void LoadMe()
		{
			base.LoadMe();
			chkManageMedia.Checked = options.ManageMedia;
			cboWrongMedia.SelectedIndex = (int)options.WrongMediaAction;
			cboUnrecognizedMedia.SelectedIndex = (int)options.UnrecognizedMediaAction;
			cboWrongMedia.Enabled = cboUnrecognizedMedia.Enabled = chkManageMedia.Checked;
			HasChanged = false;
		}

		public override void SaveMe()
		{
			options.ManageMedia = chkManageMedia.Checked;
			options.WrongMediaAction = (MediaCheckAction)cboWrongMedia.SelectedIndex;
			options.UnrecognizedMediaAction = (MediaCheckAction)cboUnrecognizedMedia.SelectedIndex;
			base.SaveMe();
			HasChanged = false;
		}
	}
}
