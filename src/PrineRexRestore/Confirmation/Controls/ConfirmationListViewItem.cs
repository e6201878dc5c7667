using System.Windows.Forms;
using PrineRexRestore.Images;
using WelmeVio.Restore;
using TaskOutcome = WelmeVio.Replicator.TreeReplicator.TaskOutcome;

namespace PrineRexRestore.Confirmation.Controls
{
	/// <summary>
	/// One restore task in the confirmation list: its result icon, where it comes from, where it
	/// goes and its progress text. A task that has ended is completed.
	/// </summary>
	public class ConfirmationListViewItem : ListViewItem
	{
		readonly RestoreTask task;
		readonly ListViewSubItem progressSubItem;

		public ConfirmationListViewItem(RestoreTask task)
			: base(new[] { string.Empty, task.RestoreFromDescription, task.RestoreToDescription, string.Empty })
		{
			this.task = task;
			progressSubItem = SubItems[3];
			ImageIndex = ResultImages.Instance.GetBlankImageIndex();
		}

		public RestoreTask Task { get { return task; } }

		public bool Completed { get; private set; }

		public string ProgressString
		{
			get { return progressSubItem.Text; }
			set { progressSubItem.Text = value; }
		}

		/// <summary>
		/// Shows the outcome's icon; an outcome the task ended with completes the item (the blank
		/// icon only clears it).
		/// </summary>
		public void SetResult(TaskOutcome outcome)
		{
			ImageIndex = ResultImages.Instance.GetResultImageIndex(outcome);
			if ((int)outcome != ResultImages.Instance.GetBlankImageIndex())
				Completed = true;
		}
	}
}
