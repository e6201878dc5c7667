namespace WelmeVio.BA.Exmerge
{
	using System;

	/// <summary>
	/// What the Monitor shows of a running mailbox export (ExmergeProgressDetail): texts ready
	/// for display, sent with the activity as its detail.
	/// </summary>
	[Serializable]
	public class ExmergeProgress
	{
		public string executionKey;
		public string serverName;
		public string period;
		public string copyStartTime;
		public string elapsedTime;
		/// <summary>
		/// "done of total (NN%)"; the detail view reads the percentage between '(' and '%'.
		/// </summary>
		public string progress;
		public string successes;
		public string failures;
		public string abortMessage;
		public bool isFinished;

		public ExmergeProgress(string executionKey, string serverName, string period)
		{
			this.executionKey = executionKey;
			this.serverName = serverName;
			this.period = period;
			this.copyStartTime = DateTime.Now.ToString("T");
			this.elapsedTime = TimeSpan.Zero.ToString();
			this.progress = string.Empty;
			this.successes = "0";
			this.failures = "0";
			this.abortMessage = string.Empty;
		}
	}
}
