using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Main;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	/// <summary>
	/// Progress of one exbackup run, refreshed from its parser: mailboxes done out of those seen,
	/// items written and failed, and a copy of each completed mailbox's counts.
	/// </summary>
	[Serializable]
	public class ExbackupProgress : ExmergeProgress
	{
		private readonly DateTime started;
		private IExbackupMailboxStatistics[] mailboxesCompleted = new IExbackupMailboxStatistics[0];

		public ExbackupProgress(ExecutionKey executionKey, string serverName, string period)
			: base(executionKey == null ? null : executionKey.Key, serverName, period)
		{
			this.started = DateTime.Now;
		}

		public IExbackupMailboxStatistics[] MailboxesCompleted
		{
			get { return this.mailboxesCompleted; }
		}

		public void Update(IExbackupStatistics statistics)
		{
			List<IExbackupMailboxStatistics> completed = new List<IExbackupMailboxStatistics>();
			foreach (IExbackupMailboxStatistics mailbox in statistics.CompletedMailboxes)
				completed.Add(new ExbackupProgressMailboxStatistics(mailbox));
			this.mailboxesCompleted = completed.ToArray();

			int done = this.mailboxesCompleted.Length;
			int total = done + statistics.MailboxesInProgress.Length;
			int percent = total == 0 ? 0 : (int)(100L * done / total);
			this.progress = string.Format("{0} of {1} ({2}%)", done, total, percent);
			this.successes = statistics.TotalItemsSuccessfulCount.ToString();
			this.failures = statistics.TotalItemsFailedCount.ToString();
			TimeSpan elapsed = DateTime.Now - this.started;
			this.elapsedTime = new TimeSpan(elapsed.Days, elapsed.Hours, elapsed.Minutes, elapsed.Seconds).ToString();

			AbstractParser parser = statistics as AbstractParser;
			this.isFinished = parser != null && parser.CurrentState >= StateEnum.Completed;
		}
	}
}
