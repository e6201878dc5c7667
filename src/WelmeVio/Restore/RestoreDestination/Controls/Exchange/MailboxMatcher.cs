using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.IO.ExchangePicker.Helpers;

namespace WelmeVio.Restore.RestoreDestination.Controls.Exchange
{
    /// <summary>
    /// One row per mailbox of the restore: whether it is restored and into which mailbox of the
    /// destination servers. UpdateDestinationMailbox writes the rows back into the matcher info.
    /// </summary>
    public class MailboxMatcher : UserControl
    {
        readonly TableLayoutPanel table = new TableLayoutPanel();
        readonly Dictionary<MailboxRestoreTask, CheckBox> restoreChecks = new Dictionary<MailboxRestoreTask, CheckBox>();
        readonly Dictionary<MailboxRestoreTask, ComboBox> destinationCombos = new Dictionary<MailboxRestoreTask, ComboBox>();

        public MailboxMatcher()
        {
            table.Dock = DockStyle.Top;
            table.AutoSize = true;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            Controls.Add(table);
        }

        public MailboxMatcherInfo MailboxMatcherInfo { get; set; }

        public MailboxDictionary MailboxDictionary { get; set; }

        /// <summary>
        /// Lays out a row for each task: its mailbox to tick, and the destination mailboxes to
        /// pick from, the matched one chosen.
        /// </summary>
        public void OrganiseTableLayout()
        {
            table.SuspendLayout();
            table.Controls.Clear();
            restoreChecks.Clear();
            destinationCombos.Clear();
            if (MailboxMatcherInfo != null)
            {
                var destinations = MailboxDictionary == null
                    ? new object[0]
                    : MailboxDictionary.Values.SelectMany(mailboxes => mailboxes).Cast<object>().ToArray();
                int row = 0;
                table.RowCount = MailboxMatcherInfo.TaskCount;
                foreach (var task in MailboxMatcherInfo.GetAllTasks())
                {
                    var check = new CheckBox { Text = task.RestoreFromDescription, AutoSize = true, Checked = MailboxMatcherInfo.ShouldRestoreMailbox(task) };
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
                    combo.Items.AddRange(destinations);
                    var destination = MailboxMatcherInfo.GetDestinationMailbox(task);
                    if (destination != null)
                        combo.SelectedItem = destination;
                    combo.Enabled = check.Checked;
                    check.CheckedChanged += (sender, e) => combo.Enabled = check.Checked;
                    table.Controls.Add(check, 0, row);
                    table.Controls.Add(combo, 1, row);
                    restoreChecks[task] = check;
                    destinationCombos[task] = combo;
                    row++;
                }
            }
            table.ResumeLayout();
        }

        /// <summary>
        /// Each ticked mailbox is restored into the mailbox picked for it; the others are not
        /// restored.
        /// </summary>
        public void UpdateDestinationMailbox()
        {
            foreach (var kvp in restoreChecks)
            {
                if (kvp.Value.Checked)
                {
                    MailboxMatcherInfo.EnableRestore(kvp.Key);
                    MailboxMatcherInfo.SetMailbox(kvp.Key, destinationCombos[kvp.Key].SelectedItem as ExchangeMailbox);
                }
                else
                {
                    MailboxMatcherInfo.DisableRestore(kvp.Key);
                }
            }
        }
    }
}
