/*
 * Hands out one TarStorageHandler per tar file, so every folder and file opened on the same
 * archive shares one handler while it is alive. The cache holds only weak references, so handlers
 * that are no longer used can be collected. Entries whose handler is gone are removed on lookup,
 * and the whole table is swept once it has grown by more than 50 entries since the last sweep.
 * Every lookup refreshes the returned handler with the caller's session.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Storage;
 
namespace WelmeVio.Data.Tar {
	internal sealed class TarStorageHandler : StorageHandler {
	
		#region Static.
		
		/// <summary>
		/// Maps each tar file to a WeakReference to its handler. It is only touched under its
		/// SyncRoot lock.
		/// </summary>
		private static HybridDictionary mg_tarHandlers = new HybridDictionary();
		/// <summary>
		/// Table size after the last sweep, used as the base for the growth threshold.
		/// </summary>
		private static long mg_lastCleanupCount;
		/// <summary>
		/// Process-wide switch read by TarStorage. When true, empty headers are skipped instead of
		/// ending the archive.
		/// </summary>
		private static bool mg_ignoreEndingHeaders = false;

		public static TarStorageHandler GetStorageHandler (
				FileSystemEventsSession session, 
				AbstractFile tarFile) {
			
			if(tarFile == null) {
				throw new ArgumentNullException("tarFile");
			}

			TarStorageHandler handler = null;
			
			lock(mg_tarHandlers.SyncRoot) {
				// An entry whose handler has been collected is removed here, so a new handler is
				// created below.
				if(mg_tarHandlers.Contains(tarFile)) {
					WeakReference weakRef = mg_tarHandlers[tarFile] as WeakReference;
					if(weakRef == null) {
						mg_tarHandlers.Remove(tarFile);
					} else {
						handler = weakRef.Target as TarStorageHandler;
						if(handler == null) {
							mg_tarHandlers.Remove(tarFile);
						}
					}
				}
				if(handler == null) {
					// Starting from 0, a sweep runs once the table reaches 51 entries. If 10
					// survive, the next sweep waits until the table exceeds 60.
					if(mg_lastCleanupCount + 50 < mg_tarHandlers.Count) {
						CleanStorageHandlers();
					}
					handler = new TarStorageHandler(session, tarFile);
					mg_tarHandlers.Add(tarFile, new WeakReference(handler));
				}
			}
			// Runs outside the lock, so a cached handler is refreshed each time it is requested.
			handler.Refresh(session);
			return handler;
		}
		
		/// <summary>
		/// Collects the dead keys first and removes them afterwards, so the dictionary is not
		/// changed while its keys are being enumerated.
		/// </summary>
		private static void CleanStorageHandlers () {
			
			ArrayList itemsToRemove = new ArrayList(mg_tarHandlers.Count);
			foreach(AbstractFile key in mg_tarHandlers.Keys) {
				WeakReference weakRef = mg_tarHandlers[key] as WeakReference;
				if(!weakRef.IsAlive) {
					itemsToRemove.Add(key);
				}
			}
			foreach(AbstractFile key in itemsToRemove) {
				mg_tarHandlers.Remove(key);
			}

			mg_lastCleanupCount = mg_tarHandlers.Count;
		}
		
		#endregion
		
		#region Public properties.

		/// <summary>
		/// Size in bytes of one tar block. It also sets the size of the end marker written by
		/// TarStorage.
		/// </summary>
		public static int BlockSize {
			get {
				return 512;
			} 
		}
		#endregion
		
		#region Public methods.
		
		private TarStorageHandler (
				FileSystemEventsSession session, 
				AbstractFile tarFile) : base(tarFile) {
		}
		
		/// <summary>
		/// Looks up the item handler for the full name and wraps it in a disposable token; callers
		/// scope the token with using.
		/// </summary>
		public TarStorageItemHandlerToken GetItemToken (string fullName) {
			return new TarStorageItemHandlerToken(GetItem(fullName, false) 
			                                      as TarStorageItemHandler);
		}
		
		#endregion
		
		#region Private/protected methods.
		
		#region StorageHandler overrides.
		
		protected override Storage CreateStorage (AbstractFile file) {
			return new TarStorage(this, file);
		}
		
		protected override StorageItemHandler CreateItemHandler (StorageItem item) {
			return new TarStorageItemHandler(this, item as TarStorageItem);
		}

		protected override StorageItemHandler CreateItemHandler (string fullName, bool exists) {
			return new TarStorageItemHandler(this, fullName, exists);
		}

		protected override StorageItemHandler CreateRootItemHandler () {
			return new TarStorageItemHandler(this);
		}
		
		#endregion
		
		#endregion
		
		#region Internal properties.
		
		internal static bool IgnoreEndingHeaders {
			get {
				return mg_ignoreEndingHeaders;
			}
			set {
				mg_ignoreEndingHeaders = value;
			}
		}
		
		#endregion
	}
}
