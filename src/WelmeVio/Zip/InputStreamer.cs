using System;
using System.Collections.Generic;
using System.Threading;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;

namespace WelmeVio.Zip
{
	/// <summary>
	/// The input thread: walks the traversers of the backup and puts each directory and file on
	/// the input queue, numbered in walk order from 1. In a differential or incremental backup a
	/// file whose archive bit is clear and that an earlier archive of the catalogue holds is only
	/// recorded, not zipped again.
	/// </summary>
	public class InputStreamer
	{
		private readonly QueueOnWait<InputStreamInfo> queueInputStreamInfo;
		private readonly EventWaitHandle exitThreadEvent;
		private readonly GlobalSynchronisation globSync;
		private readonly Maybe<IncZipManager> incZipManager;
		private readonly List<Traverser.Traverser> traversers = new List<Traverser.Traverser>();
		private ulong serial;

		public InputStreamer(QueueOnWait<InputStreamInfo> queueInputStreamInfo, EventWaitHandle exitThreadEvent, GlobalSynchronisation globSync, Maybe<IncZipManager> incZipManager)
		{
			this.queueInputStreamInfo = queueInputStreamInfo;
			this.exitThreadEvent = exitThreadEvent;
			this.globSync = globSync;
			this.incZipManager = incZipManager;
			queueInputStreamInfo.AddProducer();
		}

		public void InsertTraverser(Traverser.Traverser traverser)
		{
			traversers.Add(traverser);
		}

		public void ThreadRunIncZip()
		{
			try
			{
				foreach (Traverser.Traverser traverser in traversers)
				{
					IEnumerator<Traverser.Walker.WalkResult> walk = traverser.Walk().GetEnumerator();
					while (true)
					{
						Traverser.Walker.WalkResult w;
						try
						{
							if (!walk.MoveNext())
								break;
							w = walk.Current;
						}
						catch (Exception e)
						{
							globSync.ErrorRecords.AddInputStreamerError(traverser.GetPath(), e.Message);
							break;
						}
						if (!Put(w.Path, w.FileInfo))
							return;
						foreach (KeyValuePair<Traverser.Path.Component, Traverser.FileInfo> file in w.Files)
							if (!Put(w.Path / file.Key, file.Value))
								return;
					}
				}
			}
			finally
			{
				queueInputStreamInfo.ProducerDone();
			}
		}

		private bool Put(Traverser.Path path, Traverser.FileInfo fileInfo)
		{
			Traverser.Path sourcePath = path;
			if (globSync.copyManager != null)
				sourcePath = globSync.copyManager.TranslatePath(path);
			bool prefix;
			lock (globSync)
				prefix = globSync.PrefixDriveLetterToPath;
			InputStreamInfo info = new InputStreamInfo
			{
				Serial = ++serial,
				Path = path,
				SourcePath = sourcePath,
				FileInfo = fileInfo,
				IncludeInBackup = fileInfo.IsDirectory || IsChanged(path, fileInfo),
				PathInZip = Utilities.GetPathInZip(path, prefix),
			};
			globSync.zipProgress.FileBeingProcessed = path.LogicalPath;
			return queueInputStreamInfo.Enqueue(info, exitThreadEvent);
		}

		private bool IsChanged(Traverser.Path path, Traverser.FileInfo fileInfo)
		{
			if (globSync.BackupMethod == ZipBackupMethod.Full || globSync.BackupMethod == ZipBackupMethod.Copy)
				return true;
			if (fileInfo.ArchiveBit)
				return true;
			foreach (IncZipManager manager in incZipManager)
				return manager.PathCatalogueDict == null || !manager.PathCatalogueDict.ContainsKey(path.LogicalPath);
			return true;
		}
	}
}
