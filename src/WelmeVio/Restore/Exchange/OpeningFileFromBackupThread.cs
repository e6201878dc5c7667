/*
 * Runs an Exchange granular restore on a worker thread: LaunchExchangeGranularRestore queues a
 * tuple of backup file, instances directory, dialog and path list, and ProcessRequest unpacks it,
 * runs the restore wrapper to completion, then calls Kill.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Threading;
using WelmeVio.Traverser;

namespace WelmeVio.Restore.Exchange
{
	public class OpeningFileFromBackupThread : BaseWorkerThread
	{		
		public OpeningFileFromBackupThread(string name)
			: base("OpeningFileFromBackupThread: " + name)
		{}
		
		public void LaunchExchangeGranularRestore(Tuple<Path, Path, OpeningFileFromBackupDlg, List<Path>> data)
		{
			ExceptionIfDisposed();
			
			// Once EndLoop is set, new requests are dropped silently instead of being queued.
			if (EndLoop)
				return;
			
			this.Request(data);
		}
		
		protected override void ProcessRequest(object param)
		{
			ExceptionIfDisposed();
			
			var tuple = param as Tuple<Path, Path, OpeningFileFromBackupDlg, List<Path>>;
			// A null param, or one of any other type, is ignored without error.
			if (tuple == null)
				return;
			
			Path backupFile = tuple.Item1;
			Path backupInstancesDir = tuple.Item2;
			OpeningFileFromBackupDlg parent = tuple.Item3;
			List<Path> fileInstances = tuple.Item4;
			
			ExchangeGranularRestoreWrapper wrap = new ExchangeGranularRestoreWrapper(backupFile, backupInstancesDir, parent, tuple.Item4);
			wrap.Run();

			Kill();
		}		
	};
}
