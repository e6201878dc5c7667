using System;
using WelmeVio.BA.BackupEngines.Daemons.Core.Commands;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;

namespace WelmeVio.BA.BackupEngines.Daemons.Core
{
	/// <summary>
	/// The engines' way to the backup service's daemon: tells the service's job dependencies that
	/// a VSS snapshot has been taken and that a restore started or ended, so jobs waiting on those
	/// can go on.
	/// </summary>
	[Serializable]
	public class BADaemonProxy : FlexibleBADaemonProxy
	{
		/// <summary>
		/// A null invoker passed to SetInstance clears this to null.
		/// </summary>
		private static BADaemonProxy staticInstance;

		/// <summary>
		/// The instance SetInstance made; otherwise (inside the service, where only
		/// FlexibleBADaemonProxy.Instance is set up) a proxy over that shared instance's invoker;
		/// null if neither is set, so callers must handle a null.
		/// </summary>
		public static BADaemonProxy GetInstance()
		{
			BADaemonProxy proxy = staticInstance;
			if (proxy != null)
				return proxy;
			FlexibleBADaemonProxy shared = FlexibleBADaemonProxy.Instance;
			return shared == null ? null : new BADaemonProxy(shared);
		}

		public static BADaemonProxy SetInstance(ICommandInvoker commandInvoker)
		{
			staticInstance = commandInvoker == null ? null : new BADaemonProxy(commandInvoker, false);
			return staticInstance;
		}

		public BADaemonProxy(ICommandInvoker commandInvoker, bool redirected)
			: base(commandInvoker, redirected)
		{
		}

		/// <summary>
		/// A proxy of its own over the source's invoker.
		/// </summary>
		public BADaemonProxy(FlexibleBADaemonProxy source)
			: base(source)
		{
		}

		/// <summary>
		/// Has the service end the VSS snapshot dependency; waits until the service ran it.
		/// </summary>
		public virtual void SignalVssSnapshotHasBeenTaken()
		{
			Invoke(new VSSDependencyCommand());
		}

		/// <summary>
		/// Has the service hold back the jobs that wait on restores while the restore of this key
		/// runs.
		/// </summary>
		public virtual void SignalRestoreStarted(string restoreKey)
		{
			Invoke(new RestoreDependencyCommand { IsRestoreRunning = true, RestoreKey = restoreKey });
		}

		/// <summary>
		/// Has the service let go the jobs that waited on the restore of this key.
		/// </summary>
		public virtual void SignalRestoreEnded(string restoreKey)
		{
			Invoke(new RestoreDependencyCommand { IsRestoreRunning = false, RestoreKey = restoreKey });
		}
	}
}
