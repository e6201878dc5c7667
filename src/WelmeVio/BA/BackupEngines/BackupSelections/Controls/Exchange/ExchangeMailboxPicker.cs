using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.BA.IO.ExchangePicker.Helpers;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.BA.BackupEngines.BackupSelections.Controls.Exchange
{
	/// <summary>
	/// Picks the mailboxes to back up from those of the server: all of them, or the ones ticked;
	/// hidden and disabled mailboxes are listed only when asked for.
	/// </summary>
	public class ExchangeMailboxPicker : UserControl
	{
		[LocalizedSetting]
		static string lsTitle = "Select mailboxes";
		[LocalizedSetting]
		static string lsDescription = "Tick the mailboxes to back up, or back up all of them.";
		[LocalizedSetting]
		static string lsSelectAll = "All mailboxes";
		[LocalizedSetting]
		static string lsIncludeHidden = "Include hidden mailboxes";
		[LocalizedSetting]
		static string lsIncludeDisabled = "Include disabled mailboxes";

		private readonly List<Entry> mailboxes;
		private readonly CheckedListBox mailboxList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
		private readonly CheckBox selectAllCheckBox = new CheckBox { Text = lsSelectAll, Dock = DockStyle.Top, AutoSize = true };
		private readonly CheckBox includeHiddenCheckBox = new CheckBox { Text = lsIncludeHidden, Dock = DockStyle.Bottom, AutoSize = true };
		private readonly CheckBox includeDisabledCheckBox = new CheckBox { Text = lsIncludeDisabled, Dock = DockStyle.Bottom, AutoSize = true };
		private readonly HashSet<string> ticked;

		static ExchangeMailboxPicker()
		{
			LocalizedSettings.Load(typeof(ExchangeMailboxPicker));
		}

		public ExchangeMailboxPicker(ExchangeMailbox[] availableMailboxes, string[] selectedMailboxes, bool isAllSelected, bool includeHidden, bool includeDisabled)
		{
			mailboxes = availableMailboxes.Select(mailbox => new Entry(mailbox)).OrderBy(entry => entry.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
			ticked = new HashSet<string>(selectedMailboxes ?? new string[0], StringComparer.OrdinalIgnoreCase);
			selectAllCheckBox.Checked = isAllSelected;
			includeHiddenCheckBox.Checked = includeHidden;
			includeDisabledCheckBox.Checked = includeDisabled;

			Width = 400;
			Height = 360;
			Controls.Add(mailboxList);
			Controls.Add(selectAllCheckBox);
			Controls.Add(includeHiddenCheckBox);
			Controls.Add(includeDisabledCheckBox);

			mailboxList.ItemCheck += (sender, e) =>
			{
				string name = (string)mailboxList.Items[e.Index];
				if (e.NewValue == CheckState.Checked)
					ticked.Add(name);
				else
					ticked.Remove(name);
			};
			selectAllCheckBox.CheckedChanged += (sender, e) => FillList();
			includeHiddenCheckBox.CheckedChanged += (sender, e) => FillList();
			includeDisabledCheckBox.CheckedChanged += (sender, e) => FillList();
			FillList();
		}

		public bool IsSelectAll
		{
			get { return selectAllCheckBox.Checked; }
		}

		public bool IsIncludeHidden
		{
			get { return includeHiddenCheckBox.Checked; }
		}

		public bool IsIncludeDisabled
		{
			get { return includeDisabledCheckBox.Checked; }
		}

		/// <summary>
		/// The names of the mailboxes chosen: every one listed when all are selected.
		/// </summary>
		public string[] GetSelectedMailboxes()
		{
			return Listed.Where(entry => IsSelectAll || ticked.Contains(entry.Name)).Select(entry => entry.Name).ToArray();
		}

		/// <summary>
		/// Shows the picker in a dialog with OK and Cancel.
		/// </summary>
		public DialogResult ShowInForm()
		{
			using (BannerForm form = new BannerForm(this, BannerFormType.OkCancel, lsTitle, lsDescription))
			{
				form.StartPosition = FormStartPosition.CenterParent;
				return form.ShowDialog();
			}
		}

		private IEnumerable<Entry> Listed
		{
			get { return mailboxes.Where(entry => (IsIncludeHidden || !entry.Hidden) && (IsIncludeDisabled || !entry.Disabled)); }
		}

		private void FillList()
		{
			mailboxList.BeginUpdate();
			mailboxList.Items.Clear();
			foreach (Entry entry in Listed)
				mailboxList.Items.Add(entry.Name, IsSelectAll || ticked.Contains(entry.Name));
			mailboxList.Enabled = !IsSelectAll;
			mailboxList.EndUpdate();
		}

		private class Entry
		{
			public readonly string Name;
			public readonly bool Hidden;
			public readonly bool Disabled;

			public Entry(ExchangeMailbox mailbox)
			{
				Name = mailbox.Name;
				Hidden = mailbox.IsHidden;
				Disabled = mailbox.IsDisabled;
			}
		}
	}
}
