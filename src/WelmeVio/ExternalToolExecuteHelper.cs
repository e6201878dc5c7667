using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace WelmeVio
{
	/// <summary>
	/// Runs an external program (a command-line tool) and collects what it writes.
	/// </summary>
	public class ExternalToolExecuteHelper
	{
		/// <summary>
		/// Runs the tool to its end and returns its standard output.
		/// </summary>
		public static string Execute(string filePath, string arguments)
		{
			StringBuilder sb = new StringBuilder();
			new ExternalToolExecuteHelper().ExecuteExternalToolWithTimeoutMS(filePath, arguments, Timeout.Infinite, true, ref sb, false, CancellationToken.None);
			return sb.ToString();
		}

		/// <summary>
		/// Runs the tool, appending its standard output (and its error output where
		/// includeErrorOutput is set) to output, and returns its exit code. A tool still running
		/// after timeoutMs (Timeout.Infinite: no limit) is killed and TimeoutException thrown; on
		/// cancellation it is killed and OperationCanceledException thrown.
		/// </summary>
		public int ExecuteExternalToolWithTimeoutMS(string filePath, string arguments, int timeoutMs, bool noWindow,
			ref StringBuilder output, bool includeErrorOutput, CancellationToken cancellationToken)
		{
			StringBuilder collected = output;
			ProcessStartInfo startInfo = new ProcessStartInfo(filePath, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = noWindow,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};

			using (Process process = new Process { StartInfo = startInfo })
			{
				DataReceivedEventHandler append = (sender, e) =>
				{
					if (e.Data != null)
					{
						lock (collected)
						{
							collected.AppendLine(e.Data);
						}
					}
				};
				process.OutputDataReceived += append;
				if (includeErrorOutput)
				{
					process.ErrorDataReceived += append;
				}

				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();

				Stopwatch watch = Stopwatch.StartNew();
				while (!process.WaitForExit(100))
				{
					if (cancellationToken.IsCancellationRequested)
					{
						Kill(process);
						cancellationToken.ThrowIfCancellationRequested();
					}
					if (timeoutMs != Timeout.Infinite && watch.ElapsedMilliseconds > timeoutMs)
					{
						Kill(process);
						throw new TimeoutException(string.Format("'{0} {1}' did not end within {2} ms", filePath, arguments, timeoutMs));
					}
				}

				// Waits for the output readers to reach the end of the streams.
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		private static void Kill(Process process)
		{
			try
			{
				process.Kill();
			}
			catch (InvalidOperationException)
			{
				// it ended meanwhile
			}
		}

		/// <summary>
		/// Starts the program under the identity (an account logged on to this machine) through the
		/// Windows task scheduler: a one-off task is created, run and removed again, and the process
		/// it started is handed back for the caller to wait on. A scheduler failure throws.
		/// </summary>
		public static Process LaunchUsingTaskScheduler(string filePath, string arguments, string identity)
		{
			string taskName = "WelmeVio-" + Guid.NewGuid().ToString("N");
			string taskCommand = ("\"" + filePath + "\" " + arguments).Replace("\"", "\\\"");
			DateTime launched = DateTime.Now;
			RunTaskScheduler(string.Format("/Create /F /TN \"{0}\" /SC ONCE /ST 00:00 /IT /RU \"{1}\" /TR \"{2}\"", taskName, identity, taskCommand));
			try
			{
				RunTaskScheduler(string.Format("/Run /TN \"{0}\"", taskName));
				string processName = System.IO.Path.GetFileNameWithoutExtension(filePath);
				// The scheduler starts the program on its own: it is looked for for up to 10 seconds.
				for (int attempt = 0; attempt < 100; attempt++)
				{
					foreach (Process candidate in Process.GetProcessesByName(processName))
					{
						if (candidate.StartTime >= launched)
							return candidate;
					}
					Thread.Sleep(100);
				}
				throw new InvalidOperationException(string.Format("The task scheduler did not start {0} for {1}", filePath, identity));
			}
			finally
			{
				RunTaskScheduler(string.Format("/Delete /F /TN \"{0}\"", taskName));
			}
		}

		private static void RunTaskScheduler(string arguments)
		{
			StringBuilder output = new StringBuilder();
			int exitCode = new ExternalToolExecuteHelper().ExecuteExternalToolWithTimeoutMS("schtasks.exe", arguments, 60000, true, ref output, true, CancellationToken.None);
			if (exitCode != 0)
				throw new InvalidOperationException(string.Format("schtasks {0} failed ({1}): {2}", arguments, exitCode, output));
		}
	}
}
