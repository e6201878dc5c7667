using System;
using System.Windows.Forms;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.FileSystem.Quick;
using WelmeVio.Data.GZip;



namespace WelmeVio.Data.Tar
{
	/// <summary>
	/// This class regroup some methods to quickly add files or extract some files
	/// from a Tar file with one single line of code.
	/// </summary>
	public static class QuickTar
	{
		/// <summary>
		/// This delegate represents a method that is executed whenever
		/// a file chunk is written to an archive by an instance of <see cref="QuickTarCompression"/>.
		/// </summary>
		/// <param name="currentItemName">The name of the current file whose bytes are currently processed.</param>
		/// <param name="currentItemBytesProcessed">The number of bytes, from the current file, already processed by the archive.</param>
		/// <param name="currentItemTotalBytes">The total number of bytes, from the current file, to process.</param>
		/// <param name="currentItemPercent">The percentage of progression of the bytes and the current file.</param>
		/// <param name="allFilesBytesProcessed">The number of bytes, from all the compressed files, already processed by the archive.</param>
		/// <param name="allFilesTotalBytes">The total number of bytes, from all the compressed files, to process.</param>
		/// <param name="allFilesPercent">The percentage of progression of the bytes and all the files.</param>
		/// <param name="userParams">An object containing user data, or null of not defined.</param>
		public delegate void ByteProgressionCallback(string currentItemName, long currentItemBytesProcessed, long currentItemTotalBytes, byte currentItemPercent, long allFilesBytesProcessed, long allFilesTotalBytes, byte allFilesPercent, object userParams);

		/// <summary>
		/// This delegate represents a method that is executed whenever
		/// an item is compress by an instance of <see cref="QuickTarCompression"/>.
		/// </summary>
		/// <param name="currentItemName">The name of the item that is compressed.</param>
		/// <param name="itemsProcessed">The number of items that has been processed already.</param>
		/// <param name="totalItemsCount">The total number of all the items to process.</param>
		/// <param name="totalItemsPercent">The percentage of progression of the number of items processed.</param>
		/// <param name="abort">Specify true to abort.</param>
		/// <param name="userParams">An object containing user data, or null of not defined.</param>
		public delegate void ItemProgressionCallback(string currentItemName, long itemsProcessed, long totalItemsCount, byte totalItemsPercent, ref bool abort, object userParams);



		// Variables
		private static QuickTarCompression mg_quickTarCompression = new QuickTarCompression();
		/// <summary>
		/// Only the latest operation's folder is kept here, so the abort flag set by
		/// OnItemProgression reaches just the call now running, and concurrent calls on different
		/// threads overwrite each other.
		/// </summary>
		private static MultipleItemListFolder mg_multipleItemListFolder; // A reference to the temp folder used, from which we can abort



		/// <summary>
		/// Quickly adds the specified files to a tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the Tar.</param>
		public static void Tar(string tarFileName, params string[] filesToTar)
		{
			// Delegates with compressTar false, so this form always writes a plain, uncompressed
			// tar.
			QuickTar.Tar(tarFileName, false, filesToTar);
		}
		
		/// <summary>
		/// Quickly adds the specified files to a tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the Tar.</param>
		public static void Tar(string tarFileName, bool compressTar, params string[] filesToTar)
		{
			// Replaces existing entries, recurses into folders and keeps the paths; change these
			// defaults here and every caller of the short forms gets the change.
			QuickTar.Tar(tarFileName, true, true, true, compressTar, filesToTar);
		}

		/// <summary>
		/// Quickly adds the specified files to a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to tar.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the tar file.</param>
		public static void Tar(string tarFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToTar)
		{
			// Passes no callbacks and no compression, so this form runs silently and writes an
			// uncompressed tar.
			QuickTar.Tar(tarFileName, replaceExistingFiles, recursive, preservePaths, false, null, null, null, filesToTar);
		}

		/// <summary>
		/// Quickly adds the specified files to a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to tar.</param>
		/// <param name="compressTar">Indicates whether or not to compress the created Tar file. This only applies when creating a Tar, not when updating an existing one.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the tar file.</param>
		public static void Tar(string tarFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, bool compressTar, params string[] filesToTar)
		{
			// Same as the overload with callbacks, passing null for both callbacks and for
			// userParams.
			QuickTar.Tar(tarFileName, replaceExistingFiles, recursive, preservePaths, compressTar, null, null, null, filesToTar);
		}
		
		/// <summary>
		/// Quickly adds the specified files to a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to tar.</param>
		/// <param name="byteProgressionCallback">The method to call whenever a chunk of bytes is written to the tar file.</param>
		/// <param name="itemProgressionCallback">The method to call whenever an item is added to the tar file.</param>
		/// <param name="userParams">An object containing user data, or null of not defined.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the tar file.</param>
		public static void Tar(string tarFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, QuickTar.ByteProgressionCallback byteProgressionCallback, QuickTar.ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToTar)
		{
			// Compression is forced off here; use the overload with compressTar to gzip the
			// output.
			QuickTar.Tar(tarFileName, replaceExistingFiles, recursive, preservePaths, false, byteProgressionCallback, itemProgressionCallback, userParams, filesToTar);
		}

		/// <summary>
		/// Quickly adds the specified files to a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to add the files too.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to tar.</param>
		/// <param name="compressTar">Indicates whether or not to compress the created Tar file. This only applies when creating a Tar, not when updating an existing one.</param>
		/// <param name="byteProgressionCallback">The method to call whenever a chunk of bytes is written to the tar file.</param>
		/// <param name="itemProgressionCallback">The method to call whenever an item is added to the tar file.</param>
		/// <param name="userParams">An object containing user data, or null of not defined.</param>
		/// <param name="filesToTar">The paths to the files and folders to add to the tar file.</param>
		public static void Tar(string tarFileName, bool replaceExistingFiles, bool recursive, bool preservePaths, bool compressTar, QuickTar.ByteProgressionCallback byteProgressionCallback, QuickTar.ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToTar)
		{
			// Be safe...
			mg_quickTarCompression.ResetUserData();

			// Only FileSystemException is wrapped into QuickTarException; argument exceptions and
			// anything else reach the caller unchanged.
			try
			{
				// The checks run after ResetUserData, so even a rejected call clears the callbacks
				// stored by the previous operation.
				if(tarFileName == null)
					throw new ArgumentNullException("tarFileName");
				if(tarFileName.Length == 0)
					throw new ArgumentException("The Tar file name cannot be empty.", "tarFileName");
				if(filesToTar == null)
					throw new ArgumentNullException("filesToTar");
				if(filesToTar.Length == 0)
					throw new ArgumentException("You must specify at least one file to add to the archive.", "filesToTar");

				// Create file system events
				FileSystemEvents events = new FileSystemEvents();

				// If the user defined callbacks, set them up
				if(byteProgressionCallback != null)
				{
					// The static handler cannot see the caller's delegate, so the delegate and
					// userParams are stored under a key that OnByteProgression reads back.
					events.ByteProgression += new ByteProgressionEventHandler(QuickTar.OnByteProgression);
					mg_quickTarCompression.AddUserData("ByteProgression", new object[] { byteProgressionCallback, userParams });
				}

				if(itemProgressionCallback != null)
				{
					// Same handoff as above under the "ItemProgression" key; without this entry
					// OnItemProgression would find no callback to call.
					events.ItemProgression += new ItemProgressionEventHandler(QuickTar.OnItemProgression);
					mg_quickTarCompression.AddUserData("ItemProgression", new object[] { itemProgressionCallback, userParams });
				}

				// Create the Tar file
				AbstractFile tarFile = null; 
				// The gzip wrapper is chosen once at creation; the compressTar doc notes it only
				// applies when a new tar is created.
				if(compressTar)
					tarFile = new GZippedFile(new DiskFile(tarFileName));
				else
					tarFile = new DiskFile(tarFileName);

				// Open the archive
				TarArchive tarArchive = new TarArchive(events, null, tarFile);
				// All changes are grouped in one batch that ends when the using block is left, so
				// the archive file is written once rather than once per added item.
				using(new AutoBatchUpdate(tarArchive))
				{
					// Add the files to the archive
					NameFilter tarNameFilter = new NameFilter(tarFile.Name);
					// Keeps the tar file itself out of the list, so archiving the folder that
					// holds it cannot add the archive into itself.
					NotFilter filterOutTarFilter = new NotFilter(tarNameFilter);

					// Create the list
					System.Collections.Generic.List<FileSystemItem> itemList = mg_quickTarCompression.CreateItemListFromPaths(tarArchive, true, filesToTar, recursive, filterOutTarFilter);
					
					// Create the collection and specify if we want the file to be in the root folder or to preserve there path in our Tar archive.
					mg_multipleItemListFolder = new MultipleItemListFolder(itemList, preservePaths);

					// Copy the files
					mg_multipleItemListFolder.CopyFilesTo(events, null, tarArchive, recursive, replaceExistingFiles, filterOutTarFilter );
				}
			}
			catch(FileSystemException ex)
			{
				// The original exception is kept as the inner exception so the caller can still
				// see the underlying file system error.
				throw new QuickTarException("An error occurred while adding files to the tar file.", ex);
			}
		}



		/// <summary>
		/// Quickly untars (extracts) files from a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to untar.</param>
		/// <param name="destinationFolder">The destination folder in which to extract the files.</param>
		/// <param name="isTarCompressed">Indicates whether or not the Tar is compressed.</param>
		/// <param name="filesToUntar">The files or folders to extract from the archive.</param>
		public static void Untar(string tarFileName, string destinationFolder, bool isTarCompressed, params string[] filesToUntar)
		{
			// Defaults are replace, recurse and keep paths, with no callbacks.
			QuickTar.Untar(tarFileName, destinationFolder, true, true, true, isTarCompressed, null, null, null, filesToUntar);
		}
		
		/// <summary>
		/// Quickly untars (extracts) files from a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to untar.</param>
		/// <param name="destinationFolder">The destination folder in which to extract the files.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to untar.</param>
		/// <param name="isTarCompressed">Indicates whether or not the Tar is compressed.</param>
		/// <param name="filesToUntar">The files or folders to extract from the archive.</param>
		public static void Untar(string tarFileName, string destinationFolder, bool replaceExistingFiles, bool recursive, bool preservePaths, bool isTarCompressed, params string[] filesToUntar)
		{
			// No progress callbacks and no userParams are passed in this form.
			QuickTar.Untar(tarFileName, destinationFolder, replaceExistingFiles, recursive, preservePaths, isTarCompressed, null, null, null, filesToUntar);
		}

		/// <summary>
		/// Quickly untars (extracts) files from a Tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the Tar file to untar.</param>
		/// <param name="destinationFolder">The destination folder in which to extract the files.</param>
		/// <param name="replaceExistingFiles">Indicates whether or not existing files should be replaced by the new ones.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be added.</param>
		/// <param name="preservePaths">Indicates whether or not to preserve the paths to the files to untar.</param>
		/// <param name="isTarCompressed">Indicates whether or not the Tar is compressed.</param>
		/// <param name="byteProgressionCallback">The method to call whenever a chunk of bytes is written to the tar file.</param>
		/// <param name="itemProgressionCallback">The method to call whenever an item is added to the tar file.</param>
		/// <param name="userParams">An object containing user data, or null of not defined.</param>
		/// <param name="filesToUntar">The paths to the files and folders to add to the tar file.</param>
		public static void Untar(string tarFileName, string destinationFolder, bool replaceExistingFiles, bool recursive, bool preservePaths, bool isTarCompressed, QuickTar.ByteProgressionCallback byteProgressionCallback, QuickTar.ItemProgressionCallback itemProgressionCallback, object userParams, params string[] filesToUntar)
		{
			// Be safe...
			mg_quickTarCompression.ResetUserData();

			try
			{
				if(tarFileName == null)
					throw new ArgumentNullException("tarFileName");
				if(tarFileName.Length == 0)
					throw new ArgumentException("The Tar file name cannot be empty.", "tarFileName");

				if(destinationFolder == null)
					throw new ArgumentNullException("destinationFolder");
				if(destinationFolder.Length == 0)
					throw new ArgumentException("The destination folder path cannot be empty.", "destinationFolder");

				// An empty list is reported as ArgumentNullException too, not ArgumentException as
				// in Tar and Remove.
				if(filesToUntar == null || filesToUntar.Length == 0)
					throw new ArgumentNullException("filesToUntar");

				// 1-) 	First create the archive
				AbstractFile tarFile = null;
				// For a compressed tar the inner tar is taken from the gzip archive rather than
				// wrapping the disk file as Tar and Remove do.
				if(isTarCompressed)
				{
					GZipArchive gzipArchive = new GZipArchive(new DiskFile(tarFileName));

					// Exists is false both when the file is missing and when it is not gzip data,
					// so one message covers both cases.
					if(!gzipArchive.Exists)
						throw new ArgumentException("The tar file does not exist or is not compressed.", "tarFileName");

					// A gzip stream holds a single file, so the first entry found is the tar
					// inside it.
					AbstractFile[] afiles = gzipArchive.GetFiles(true, "*");
					tarFile = afiles[0];
				}
				else
					tarFile = new DiskFile(tarFileName);

				// Checked again for both branches, so a plain path that does not exist is rejected
				// before the archive is opened.
				if(!tarFile.Exists)
					throw new ArgumentException("The tar file does not exist.", "tarFileName");

				// 2-) Create file system events
				FileSystemEvents events = new FileSystemEvents();

				// If the user defined callbacks, set them up
				if(byteProgressionCallback != null)
				{
					// The delegate and userParams are stored for the static handler, exactly as
					// Tar does.
					events.ByteProgression += new ByteProgressionEventHandler(QuickTar.OnByteProgression);
					mg_quickTarCompression.AddUserData("ByteProgression", new object[] { byteProgressionCallback, userParams });
				}

				if(itemProgressionCallback != null)
				{
					events.ItemProgression += new ItemProgressionEventHandler(QuickTar.OnItemProgression);
					mg_quickTarCompression.AddUserData("ItemProgression", new object[] { itemProgressionCallback, userParams });
				}

				// 3-) Open the archive
				TarArchive tarArchive = new TarArchive(events, null, tarFile);
				// The batch groups the read operations and ends when the using block is left, even
				// if copying throws.
				using(new AutoBatchUpdate(tarArchive))
				{
					// Create the destination folder
					DiskFolder destionationFolder = new DiskFolder(destinationFolder);

					// 4-) Extract the file to the destination folder
					NameFilter tarNameFilter = new NameFilter(tarFile.Name);
					// The same self-exclusion filter as in Tar, so an entry named like the archive
					// itself is skipped when the list is built.
					NotFilter filterOutTarFilter = new NotFilter(tarNameFilter);

					// Create the list
					System.Collections.Generic.List<FileSystemItem> itemList = mg_quickTarCompression.CreateItemListFromPaths(tarArchive, false, filesToUntar, recursive, filterOutTarFilter);
					
					// Create the collection and specify if we want the file to be in the root folder or to preserve there path in our Tar archive.
					mg_multipleItemListFolder = new MultipleItemListFolder(itemList, preservePaths);

					// Copy the files
					mg_multipleItemListFolder.CopyFilesTo(events, null, destionationFolder, recursive, replaceExistingFiles, "*.*");
				}
			}
			catch(FileSystemException ex)
			{
				// Only FileSystemException is wrapped; argument errors pass through as they are.
				throw new QuickTarException("An error occurred while extracting files from the tar file.", ex);
			}
		}



		/// <summary>
		/// Quickly remove the specified files from a tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the tar file from where to remove the files.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be searched.</param>
		/// <param name="filesToRemove">The paths and files to look for and remove from the tar.</param>
		public static void Remove(string tarFileName, bool recursive, params string[] filesToRemove)
		{
			// Delegates with isTarCompressed false, so the file is read as a plain tar.
			QuickTar.Remove(tarFileName, recursive, false, filesToRemove);
		}
		
		/// <summary>
		/// Quickly remove the specified files from a tar file.
		/// </summary>
		/// <param name="tarFileName">The name of the tar file from where to remove the files.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be searched.</param>
		/// <param name="isTarCompressed">Indicates whether or not the tar is compressed.</param>
		/// <param name="filesToRemove">The paths and files to look for and remove from the tar.</param>
		public static void Remove(string tarFileName, bool recursive, bool isTarCompressed, params string[] filesToRemove)
		{
			// Be safe...
			mg_quickTarCompression.ResetUserData();

			// No events are set up here; removal reports no progress and cannot be aborted.
			try
			{
				if(tarFileName == null)
					throw new ArgumentNullException("tarFileName");
				if(tarFileName.Length == 0)
					throw new ArgumentException("The Tar file name cannot be empty.", "tarFileName");

				// A null list and an empty list raise different exception types.
				if(filesToRemove == null)
					throw new ArgumentNullException("filesToRemove");
				if(filesToRemove.Length == 0)
					throw new ArgumentException("You must specify at least one files to remove from the archive.", "filesToRemove");

				// 1-) 	First create the archive
				AbstractFile tarFile = null;
				if(isTarCompressed)
					tarFile = new GZippedFile(new DiskFile(tarFileName));
				else
					tarFile = new DiskFile(tarFileName);

				// A missing tar is an argument error, and it is not wrapped in QuickTarException.
				if(!tarFile.Exists)
					throw new ArgumentException("The tar must exist.", "tarFileName");

				// 2-) Open the archive
				TarArchive tarArchive = new TarArchive(tarFile);
				// All removals happen in one batch, so the archive is rewritten once when the
				// block ends.
				using(new AutoBatchUpdate(tarArchive))
				{
					// 3-) Remove the specified files
					mg_quickTarCompression.RemoveFiles(tarArchive, recursive, filesToRemove);
				}
			}
			catch(FileSystemException ex)
			{
				throw new QuickTarException("An error occurred while removing files from the tar file.", ex);
			}
		}



		/// <summary>
		/// Quickly gets the items contained in a Tar file, that correspond to the specified
		/// filter if any.
		/// </summary>
		/// <param name="tarFileName">The Tar file from which to get the content.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be searched.</param>
		/// <param name="filters">The filters to apply.</param>
		/// <returns>An array of objects that contain information about the items in the Tar file, or an empty array of not items were found.</returns>
		public static QuickTarItem[] GetTarContents(string tarFileName, bool recursive, params string[] filters)
		{
			// Delegates with isTarCompressed false; a gzipped tar needs the overload with that
			// flag.
			return QuickTar.GetTarContents(tarFileName, recursive, false, filters);
		}
		
		/// <summary>
		/// Quickly gets the items contained in a Tar file, that correspond to the specified
		/// filter if any.
		/// </summary>
		/// <param name="tarFileName">The Tar file from which to get the content.</param>
		/// <param name="recursive">Indicates whether or not sub folders and their subsequent sub folders should also be searched.</param>
		/// <param name="isTarCompressed">Indicates whether or not the tar is compressed.</param>
		/// <param name="filters">The filters to apply.</param>
		/// <returns>An array of objects that contain information about the items in the Tar file, or an empty array of not items were found.</returns>
		public static QuickTarItem[] GetTarContents(string tarFileName, bool recursive, bool isTarCompressed, params string[] filters)
		{
			// Be safe...
			mg_quickTarCompression.ResetUserData();
			// Stays null if the conversion is never reached, and is swapped for an empty array
			// below so callers never get null.
			QuickTarItem[] items = null;

			// As in the other operations, only FileSystemException is wrapped.
			try
			{
				// Filters are not checked here; null or empty filters are passed straight to
				// GetFolderContents.
				if(tarFileName == null)
					throw new ArgumentNullException("tarFileName");
				if(tarFileName.Length == 0)
					throw new ArgumentException("The Tar file name cannot be empty.", "tarFileName");

				// 1-) 	First create the archive
				AbstractFile tarFile = null;
				if(isTarCompressed)
					tarFile = new GZippedFile(new DiskFile(tarFileName));
				else
					tarFile = new DiskFile(tarFileName);

				// A missing file is an argument error, not an empty result.
				if(!tarFile.Exists)
					throw new ArgumentException("The tar must exist.", "tarFileName");

				// No batch is opened because listing makes no changes to the archive.
				TarArchive tarArchive = new TarArchive(tarFile);

				// Get the quick system items
				AbstractQuickActionItem[] quickItems = mg_quickTarCompression.GetFolderContents(tarArchive, recursive, filters);

				// Convert to QuickTarItem[]
				items = Array.ConvertAll<AbstractQuickActionItem, QuickTarItem>(quickItems, new Converter<AbstractQuickActionItem, QuickTarItem>(QuickTar.ConvertToQuickTarItem));
			}
			catch(FileSystemException ex)
			{
				// Wrapped with the original as the inner exception; the method does not return
				// after this.
				throw new QuickTarException("An error occurred while getting content of tar file.", ex);
			}
			
			// Guarantees a non-null result for the caller.
			if(items == null)
				items = new QuickTarItem[0];

			// The array may be empty when no entry matches.
			return items;
		}



		// Static event hanler
		private static void OnByteProgression(object sender, ByteProgressionEventArgs e)
		{
			// Retrieve the user parameters
			object[] userData = mg_quickTarCompression.GetUserData("ByteProgression");
			// The entry is only stored when a byte callback was given, and this handler is only
			// subscribed in that case, so userData is present here.
			QuickTar.ByteProgressionCallback progressionCallback = (QuickTar.ByteProgressionCallback)userData[0];
			// Forwards the same userParams object the caller passed, with no copy made.
			object userParams = userData[1];

			// Call user callback
			progressionCallback(e.CurrentItem.FullName, e.CurrentFileBytes.Processed, e.CurrentFileBytes.Total, e.CurrentFileBytes.Percent, e.AllFilesBytes.Processed, e.AllFilesBytes.Total, e.AllFilesBytes.Percent, userParams);
		}
		
		/// <summary>
		/// Called for each item; the abort value set by the callback is applied to the folder of
		/// the running operation.
		/// </summary>
		private static void OnItemProgression(object sender, ItemProgressionEventArgs e)
		{
			// Retrieve the user parameters
			object[] userData = mg_quickTarCompression.GetUserData("ItemProgression");
			// The entry is only stored when an item callback was given, matching the subscription.
			QuickTar.ItemProgressionCallback progressionCallback = (QuickTar.ItemProgressionCallback)userData[0];
			object userParams = userData[1];

			// Call user callback
			bool abort = false;
			// abort starts false each time, so a callback that leaves it unchanged clears any
			// abort set earlier in the same operation.
			progressionCallback(e.CurrentItem.FullName, e.AllItems.Processed, e.AllItems.Total, e.AllItems.Percent, ref abort, userParams);

			// Check if we need to abort...
			mg_multipleItemListFolder.AbortCurrentOperation =  abort;
		}



		// Private methods
		private static QuickTarItem ConvertToQuickTarItem(AbstractQuickActionItem item)
		{
			// A plain cast; every item is created as a QuickTarItem by QuickTarCompression, so it
			// does not fail for items found there.
			return (QuickTarItem)item;
		}
	}
}
