/*
 * Keeps one TarStorageHandler per tar file in a static table of weak references. Callers opening
 * the same file share a handler while it is alive, and a new one is built once it has been
 * collected. GetStorageHandler does the lookup, eviction and creation under a lock, then refreshes
 * the handler with the caller's session after releasing it. The factory overrides give the base
 * class TarStorage and TarStorageItemHandler objects.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Storage;
using WelmeVio.Data.Legacy.FileSystem;

namespace WelmeVio.Data.Legacy.Tar
{
	/// <summary>
	/// Tar file handler
	/// </summary>
	internal sealed class TarStorageHandler : StorageHandler
	{

		public static TarStorageHandler GetStorageHandler(FileSystemEventsSession session, AbstractFile tarFile)
		{
			if (tarFile == null)
				throw new ArgumentNullException("tarFile");
			TarStorageHandler handler = null;

			// Lookup and insert happen as one step. Otherwise two threads could both miss and both
			// Add the same key, and HybridDictionary.Add throws on a duplicate key.
			lock (mg_tarHandlers.SyncRoot)
			{
				if (mg_tarHandlers.Contains(tarFile))
				{
					WeakReference handlerReference = mg_tarHandlers[tarFile] as WeakReference;
					if (handlerReference == null)
					{
						mg_tarHandlers.Remove(tarFile);
					}
					else
					{
						handler = handlerReference.Target as TarStorageHandler;
						if (handler == null)
							mg_tarHandlers.Remove(tarFile);
					}
				}

				if (handler == null)
				{
					// Dead entries are swept only after the table has grown by more than 50 since
					// the last sweep. For example, if 10 entries remain after a sweep, the next
					// one runs when the count reaches 61.
					if (mg_lastCleanupCount + 50L < mg_tarHandlers.Count)
						CleanStorageHandlers();

					handler = new TarStorageHandler(session, tarFile);
					mg_tarHandlers.Add(tarFile, new WeakReference(handler));
				}
			}
			// Runs for both reused and newly built handlers, outside the lock.
			handler.Refresh(session);
			return handler;
		}

		#region Constants

		/// <summary>
		/// Tar block size in bytes; TarStorage.Complete writes two such blocks.
		/// </summary>
		public static int BlockSize
		{
			get { return 512; }
		}

		#endregion

		private TarStorageHandler(FileSystemEventsSession session, AbstractFile tarFile) : base(tarFile)
		{}

		/// <summary>
		/// Gets a token for the handler of the item in the tar specified by fullName.
		/// </summary>
		public TarStorageItemHandlerToken GetItemToken(String fullName)
		{
			return new TarStorageItemHandlerToken(GetItem(fullName, false) as TarStorageItemHandler);
		}

		#region StorageHandler implementation.

		private static void CleanStorageHandlers()
		{
			// Keys are gathered first because removing entries while enumerating Keys would
			// invalidate the enumerator.
			ArrayList oldTarFiles = new ArrayList(mg_tarHandlers.Count);
			foreach (AbstractFile oldTarFile in mg_tarHandlers.Keys)
			{
				WeakReference handlerReference = mg_tarHandlers[oldTarFile] as WeakReference;
				if (!handlerReference.IsAlive)
					oldTarFiles.Add(oldTarFile);
			}
			foreach (AbstractFile oldTarFile in oldTarFiles)
			{
				mg_tarHandlers.Remove(oldTarFile);
			}
			// The post-sweep size becomes the baseline for the growth check in GetStorageHandler.
			mg_lastCleanupCount = mg_tarHandlers.Count;
		}

		protected override WelmeVio.Data.Legacy.Utils.Storage.Storage CreateStorage(AbstractFile file)
		{
			return new TarStorage(this, file);
		}

		protected override WelmeVio.Data.Legacy.Utils.Storage.StorageItemHandler CreateItemHandler(WelmeVio.Data.Legacy.Utils.Storage.StorageItem item)
		{
			return new TarStorageItemHandler(this, item as TarStorageItem);
		}

		protected override WelmeVio.Data.Legacy.Utils.Storage.StorageItemHandler CreateItemHandler(string fullName, bool exists)
		{
			return new TarStorageItemHandler(this, fullName, exists);
		}

		protected override WelmeVio.Data.Legacy.Utils.Storage.StorageItemHandler CreateRootItemHandler()
		{
			return new TarStorageItemHandler(this);
		}

		#endregion

		//
		// Internal properties.
		//

		internal static bool IgnoreEndingHeaders
		{
			get { return mg_ignoreEndingHeaders; }
			set { mg_ignoreEndingHeaders = value; }
		}

		//
		// Private fields.
		//

		private static long mg_lastCleanupCount;
		// stores high-level file handlers.
		private static HybridDictionary mg_tarHandlers = new HybridDictionary();
		/// <summary>
		/// Static, so setting it changes how every TarStorage detects its end.
		/// </summary>
		private static Boolean mg_ignoreEndingHeaders = false;
	}
}
