using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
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
		/// Denies, or allows again, writing to a folder of images, for everyone: the images are kept
		/// from writes between backups, and opened for a change such as a new encryption password.
		/// False when the folder's access rules can't be changed.
		/// </summary>
		public static bool AdjustFolderWritePermission(string folder, bool denyWrite)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(folder);
				DirectorySecurity security = directory.GetAccessControl();
				FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Write | FileSystemRights.Delete | FileSystemRights.DeleteSubdirectoriesAndFiles,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Deny);
				if (denyWrite)
					security.AddAccessRule(rule);
				else
					security.RemoveAccessRuleAll(rule);
				directory.SetAccessControl(security);
				return true;
			}
			catch (PlatformNotSupportedException)
			{
				// No access rules on this system's folders: nothing to adjust.
				return true;
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, "Lazarus", string.Empty, string.Format("Unable to adjust the write permission of {0}", folder), ex);
				return false;
			}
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
