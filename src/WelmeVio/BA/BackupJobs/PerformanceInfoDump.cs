using System;
using System.Diagnostics;
using System.IO;

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// Times steps and appends each step's name and duration as a line to a log file.
	/// </summary>
	public class PerformanceInfoDump
	{
		private readonly string logPath;
		private readonly Stopwatch stopwatch = new Stopwatch();

		public PerformanceInfoDump(string logPath)
		{
			this.logPath = logPath;
		}

		public void StartTiming()
		{
			stopwatch.Restart();
		}

		/// <summary>
		/// Stops the clock started by StartTiming and writes "time: description took N ms".
		/// </summary>
		public void StopTiming(string description)
		{
			stopwatch.Stop();
			File.AppendAllText(logPath, string.Format("{0:u}: {1} took {2} ms{3}", DateTime.Now, description, stopwatch.ElapsedMilliseconds, Environment.NewLine));
		}
	}
}
