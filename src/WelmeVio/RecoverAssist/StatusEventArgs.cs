/*
 * Carries one status update as event data: its kind, a message, progress against a total, and an
 * error number. The parameterless constructor gives kind None, and the three-argument one gives
 * kind Progress.
 */
using System;

namespace WelmeVio.RecoverAssist
{
	public class StatusEventArgs : EventArgs
	{
		public enum StatusKindType
		{
			None = 0,
			Progress = 1,
			Error = 2,
			Complete = 3
		}

		public StatusKindType StatusType { get; set; }
		public string StatusMsg { get; set; }
		public int Progress { get; set; }
		public int Total { get; set; }
		public int Error { get; set; }

		public StatusEventArgs()
		{
			StatusType = StatusKindType.None;
		}

		/// <summary>
		/// Error stays at its default of zero here.
		/// </summary>
		public StatusEventArgs(int progress, int total, string statusMsg)
		{
			Progress = progress;
			Total = total;
			StatusMsg = statusMsg;
			StatusType = StatusKindType.Progress;
		}
	}
}
