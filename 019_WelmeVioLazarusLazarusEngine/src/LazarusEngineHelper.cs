using System;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using Lazarus.LazarusWrapper;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Lazarus.LazarusEngine
{
	/// <summary>
	/// What the engine, its destinations, restorer and verifier share: where a job's images are kept
	/// and the engine's log written to the event log.
	/// </summary>
	public static class LazarusEngineHelper
	{
		/// <summary>
		/// The folder a machine's job keeps its images in: &lt;destination&gt;\&lt;machine&gt;\&lt;job key&gt;.
		/// </summary>
		public static Path GetBackupBaseDirectory(this IBackupDestinationWithDestinationPath destination, IMachineNameJobKey machineNameJobKey)
		{
			return Path.FromString(System.IO.Path.Combine(destination.DestinationPath, machineNameJobKey.MachineName, machineNameJobKey.JobKey));
		}

		/// <summary>
		/// Writes the engine's log messages to the event log, once a second, until the token is
		/// cancelled.
		/// </summary>
		public static void SetupLazarusLogging(CancellationToken cancellationToken)
		{
			Task.Run(async () =>
			{
				while (true)
				{
					foreach (LazarusHelper.LogEntry entry in LazarusHelper.Instance.LogEntries)
					{
						if (entry.level == LogLevel.Error)
							EventLog.LogError(ErrorLevel.Error, "Lazarus", string.Empty, entry.message);
						else
							EventLog.LogDebug("Lazarus", entry.message);
					}
					if (cancellationToken.IsCancellationRequested)
						break;
					try
					{
						await Task.Delay(1000, cancellationToken);
					}
					catch (TaskCanceledException)
					{
					}
				}
			});
		}
	}
}
