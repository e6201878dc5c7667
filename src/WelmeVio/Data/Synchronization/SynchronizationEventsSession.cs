/*
 * Holds the state of one synchronization run and raises its events. Callers fill session fields
 * through the Set...Args methods and then call the matching event method, which invokes the
 * SynchronizationEvents handler only when its Wants flag is set. The args objects are built once
 * in the constructor and all read and write these same fields, so a handler sees whatever the last
 * Set call stored, and its changes are read back from the session. MasterIndex, Cancel, Actions
 * and Files are shared by several args types. Byte and item counters track progress and decide
 * when the progression event fires.
 */
using System;
using WelmeVio.Data.FileSystem;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationEventsSession.
	/// </summary>
	public class SynchronizationEventsSession
	{
		public SynchronizationEventsSession(SynchronizationEvents events, object synchronizationEventsUserData, FileSystemEvents fileSystemEvents, object fileSystemEventsUserData, object sender)
		{
			
			SenderInternal = sender;
			EventsInternal = events;
			UserData = synchronizationEventsUserData;
			FileSystemEvents = fileSystemEvents;
			FileSystemEventsUserData = fileSystemEventsUserData;
			// -1 marks no master; the args getters return null for a negative index.
			OriginalMasterIndex = -1;
			MasterIndex = -1;
			Name = string.Empty;
			// This value stays until SetMetaDataSaveArgs or SetMetaDataLoadArgs stores another
			// date.
			LastSynchronizationDate = DateTime.MaxValue;
			ComponentAccessesMetaDataFileData = true;
			FilesBytes = new ProgressionInfo();
			AllFilesBytes = new ProgressionInfo();
			FilesItems = new ProgressionInfo();
			AllFilesItems = new ProgressionInfo();

			//
			// Create these to avoid creating every time a sync event runs
			//
			SynchronizationResult = SynchronizationResult.None;
			// Each args object only stores this session reference, so building them here needs no
			// other field to be set; a handler that keeps an args object also sees the values of
			// later events.
			MetaDataLoadArgs = new SynchronizationMetaDataLoadEventArgs(this);
			MetaDataSaveArgs = new SynchronizationMetaDataEventArgs(this);
			CompareFileDataArgs = new SynchronizationCompareFileDataEventArgs(this);
			ConflictArgs = new SynchronizationConflictEventArgs(this);
			GetFileFromFolderArgs = new GetSynchronizationFileFromFolderEventArgs(this);
			AnalysisArgs = new SynchronizationAnalysisEventArgs(this);
			FolderSynchronizationProgressionArgs = new FolderSynchronizationProgressionEventArgs(this);
			ProgressionArgs = new SynchronizationProgressionEventArgs(this);
			FolderAnalysisEventArgs = new SynchronizationFolderAnalysisEventArgs(this);
		}
		
		public void OnLoadingMetaData ()
		{
			if (EventsInternal.WantsLoadingMetaData)
			{
				EventsInternal.OnLoadingMetaData(SenderInternal, MetaDataLoadArgs);
			}
		}
		public void OnMetaDataLoaded ()
		{
			if (EventsInternal.WantsMetaDataLoaded)
			{
				EventsInternal.OnMetaDataLoaded(SenderInternal, MetaDataLoadArgs);
			}
		}
		
		public void OnSavingMetaData ()
		{
			if (EventsInternal.WantsSavingMetaData)
			{
				EventsInternal.OnSavingMetaData(SenderInternal, MetaDataSaveArgs);
			}
		}
		public void OnMetaDataSaved ()
		{
			if (EventsInternal.WantsMetaDataSaved)
			{
				EventsInternal.OnMetaDataSaved(SenderInternal, MetaDataSaveArgs);
			}
		}
		
		public void OnCompareFileData ()
		{
			if (EventsInternal.WantsCompareFileData)
			{
				EventsInternal.OnCompareFileData(SenderInternal, CompareFileDataArgs);
			}
		}
		
		public int OnConflict ()
		{
			if (EventsInternal.WantsConflict)
			{
				EventsInternal.OnConflict(SenderInternal, ConflictArgs);
			}
			
			// if the user supplied a new master file index that is invalid,
			// treat it as if he cancelled the operation.
				
			if (ConflictArgs.ChosenMasterFileIndex >= Files.Length)
			{
				ConflictArgs.ChosenMasterFileIndex = -1;
			}
			// The index returned is the handler's choice, or the suggested index from
			// SetConflictArgs when no handler runs; Files must be set before the call because its
			// Length is read either way.
			return ConflictArgs.ChosenMasterFileIndex;
		}
		public void OnGettingSynchronizationFileFromFolder()
		{
			if (EventsInternal.WantsGetSynchronizationFileFromFolder)
			{
				EventsInternal.OnGettingSynchronizationFileFromFolder(SenderInternal, GetFileFromFolderArgs);
			}
		}
		
		public bool OnAnalysis ()
		{
			if (EventsInternal.WantsAnalysis)
			{
				// if user cancelled, cancel operation.
	
				EventsInternal.OnAnalysis(SenderInternal, AnalysisArgs);
			}
			// Without a handler this returns the cancel value given to SetAnalysisArgs, because
			// AnalysisArgs.Cancel reads the session's Cancel field.
			return AnalysisArgs.Cancel;
		}
		public void OnFolderSynchronizationProgression()
		{
			if (EventsInternal.WantsFolderSynchronizationProgression)
			{
				EventsInternal.OnFolderSynchronizationProgression(SenderInternal, FolderSynchronizationProgressionArgs);
			}
		}
		public void OnFolderOperationAnalysis ()
		{
			if (EventsInternal.WantsFolderOperationAnalysis)
			{
				EventsInternal.OnFolderOperationAnalysis(SenderInternal, FolderAnalysisEventArgs);
			}
		}
		
		// return true to stop exception, false otherwise.
		public bool OnException(Exception except)
		{
			return false;
		}
		
		/// <summary>
		/// The same increment goes to the current and the overall counters, so AllFilesBytes.Total
		/// is the sum of all additions; AddItemsToProcess does likewise for items.
		/// </summary>
		public void AddFilesBytesToProcess(long increment)
		{
			FilesBytes.Total += increment;
			AllFilesBytes.Total += increment;
		}
		public void AddItemsToProcess(long increment)
		{
			FilesItems.Total += increment;
			AllFilesItems.Total += increment;
		}
		
		/// <summary>
		/// Triggers the synchronization progression event on the SynchronizationEvents instance.
		/// It throws a TargetInvocationException if it caught a user exception.
		/// </summary>
		public void OnProgression(long bytesProcessed, long itemsProcessed)
		{
			// Counters only change while a progression handler is wanted, so with no handler the
			// processed totals stay where they are.
			if (EventsInternal.WantsSynchronizationProgression)
			{
				// Adding 1 keeps the divisor above zero for a threshold of 0. With the default
				// 65535 the divisor is 65536: processed bytes going from 60000 to 70000 move the
				// quotient from 0 to 1 and fire the event, while 60000 to 61000 with no new items
				// does not, unless FilesBytes reports Percent 100.
				long byteProgressionTriggerThreshold = this.Options.ByteProgressionTriggerThreshold + 1;
				long oldFilesItemsProcessed = FilesItems.Processed;
				int oldPercent = (int)(FilesBytes.Processed / byteProgressionTriggerThreshold);

				FilesBytes.Processed += bytesProcessed;
				AllFilesBytes.Processed += bytesProcessed;
				FilesItems.Processed += itemsProcessed;
				AllFilesItems.Processed += itemsProcessed;

				// The event fires when a new multiple of the divisor is reached, when the item
				// count grew in this call, or when the byte counter reports 100 percent.
				if (((FilesBytes.Processed / byteProgressionTriggerThreshold > oldPercent) || (FilesItems.Processed > oldFilesItemsProcessed)) || (FilesBytes.Percent == 100))
				{
					try
					{
						EventsInternal.OnSynchronizationProgression(SenderInternal, ProgressionArgs);
					}
					catch (Exception e)
					{
						throw new TargetInvocationException(e);
					}
				}
			}
		}

		public void OnCompleted()
		{
			// Reports whatever bytes and items remain so that the last event sees processed equal
			// to total; for example, Total 1000 and Processed 800 send 200 bytes. Nothing is sent
			// when no bytes remain, even if items do.
			if (EventsInternal.WantsSynchronizationProgression && (FilesBytes.Total - FilesBytes.Processed > 0))
			{
				OnProgression((FilesBytes.Total - FilesBytes.Processed), (FilesItems.Total - FilesItems.Processed));
			}
		}

		public void OnUndoBytesProcessed()
		{
			if (EventsInternal.WantsSynchronizationProgression)
			{
				// Takes the bytes counted in FilesBytes back out of AllFilesBytes; it is guarded
				// the same way as OnProgression, which only adds to them when a progression
				// handler is wanted.
				AllFilesBytes.Processed -= FilesBytes.Processed;
			}
		}
		
		public SynchronizationEvents SynchronizationEvents
		{
			get
			{
				return EventsInternal;
			}
		}

		#region Event args initialization methods

		/// <summary>
		/// Writes the same fields as SetMetaDataLoadArgs; MetaDataSaveArgs and MetaDataLoadArgs
		/// both read them, so both show whatever was set last.
		/// </summary>
		public void SetMetaDataSaveArgs(FileSystemItem metaDataItem, AbstractFile metaDataFile, XmlReader metaDataXmlReader, XmlWriter metaDataXmlWriter, string synchronizationName, DateTime lastSynchronizationDate, bool componentAccessesMetaDataFileData)
		{
			MetaDataItem = metaDataItem;
			MetaDataFile = metaDataFile;
			MetaDataReader = metaDataXmlReader;
			MetaDataWriter = metaDataXmlWriter;
			Name = synchronizationName;
			LastSynchronizationDate = lastSynchronizationDate;
			ComponentAccessesMetaDataFileData = componentAccessesMetaDataFileData;
		}
		
		public void SetMetaDataLoadArgs(FileSystemItem metaDataItem, AbstractFile metaDataFile, XmlReader metaDataXmlReader, XmlWriter metaDataXmlWriter, string synchronizationName, DateTime lastSynchronizationDate, bool componentAccessesMetaDataFileData)
		{
			MetaDataItem = metaDataItem;
			MetaDataFile = metaDataFile;
			MetaDataReader = metaDataXmlReader;
			MetaDataWriter = metaDataXmlWriter;
			Name = synchronizationName;
			LastSynchronizationDate = lastSynchronizationDate;
			ComponentAccessesMetaDataFileData = componentAccessesMetaDataFileData;
		}

		public void SetCompareFileDataArgs(bool componentComparesFiles, bool[] filesEqualToMaster, AbstractFile[] files, AbstractFile[] filesToCompare, int masterFileIndex)
		{
			// The short form passes false for the first two copy flags and true for
			// copyFilesToCompare, the only value the long form accepts.
			SetCompareFileDataArgs(componentComparesFiles, filesEqualToMaster, false, files, false, filesToCompare, true, masterFileIndex);
		}
		public void SetCompareFileDataArgs(bool componentComparesFiles, bool[] filesEqualToMaster, bool copyFilesEqualToMaster, AbstractFile[] files, bool copyFiles, object[] filesToCompare, bool copyFilesToCompare, int masterFileIndex)
		{
			// Checked first, so no session field changes when the call is refused.
			if (!copyFilesToCompare)
			{
				throw new ArgumentException("copyFilesToCompare at false is not supported yet.", "copyFilesToCompare");
			}
				
			// standard

			CompareFileDataArgs.ComponentComparesFiles = componentComparesFiles;
			
			// session

			FilesEqualToMaster = (bool[]) Synchronizer.CopyArray(FilesEqualToMaster, filesEqualToMaster, copyFilesEqualToMaster);
			Files = (AbstractFile[]) Synchronizer.CopyArray(Files, files, copyFiles);
			// Unlike the other arrays, filesToCompare is passed with an element type rather than a
			// copy flag, because it arrives as object[].
			FilesToCompare = (AbstractFile[]) Synchronizer.CopyArray(FilesToCompare, filesToCompare, typeof(AbstractFile));
			MasterIndex = masterFileIndex;
		}
		
		public void SetConflictArgs(AbstractFile[] files, SynchronizationConflictReason[] conflictReasons, SynchronizationAction[] actions, int originalMasterFileIndex, int suggestedMasterFileIndex, bool cancel)
		{
			SetConflictArgs(files, false, conflictReasons, false, actions, false, originalMasterFileIndex, suggestedMasterFileIndex, cancel);
		}
		
		public void SetConflictArgs(AbstractFile[] files, bool copyFiles, SynchronizationConflictReason[] conflictReasons, bool copyConflictReasons, SynchronizationAction[] actions, bool copyActions, int originalMasterFileIndex, int suggestedMasterFileIndex, bool cancel)
		{
			// standard
			
			Files = (AbstractFile[]) Synchronizer.CopyArray(Files, files, copyFiles);
			
			ConflictReasons = (SynchronizationConflictReason[]) Synchronizer.CopyArray(ConflictReasons, conflictReasons, copyConflictReasons);
			Actions= (SynchronizationAction[]) Synchronizer.CopyArray(Actions, actions, copyActions);
			
			// session

			this.OriginalMasterIndex = originalMasterFileIndex;
			// The handler starts from the suggested index in ChosenMasterFileIndex, while
			// OriginalMasterIndex keeps the value passed as the original one.
			MasterIndex = suggestedMasterFileIndex;
			Cancel = cancel;
		}
		
		public void SetGetFileFromFolderArgs(FileSystemItem[] items, int masterItemIndex, AbstractFolder folder, AbstractFile synchronizationFile)
		{
			SetGetFileFromFolderArgs(items, false, masterItemIndex, folder, synchronizationFile);
		}
	
		public void SetGetFileFromFolderArgs(FileSystemItem[] items, bool copyItems, int masterItemIndex, AbstractFolder folder, AbstractFile synchronizationFile)
		{
			Items = (FileSystemItem[])Synchronizer.CopyArray(Items, items, copyItems);
			MasterIndex = masterItemIndex;
			
			Folder = folder;
			
			File = synchronizationFile;
		}

		/// <summary>
		/// Use this overload when only the folder and the file change; Items and MasterIndex keep
		/// their earlier values.
		/// </summary>
		public void SetGetFileFromFolderArgs(AbstractFolder folder, AbstractFile synchronizationFile)
		{
			Folder = folder;

			File = synchronizationFile;
		}

		public void SetAnalysisArgs(AbstractFile[] files, int masterFileIndex, SynchronizationAction[] actions, SynchronizationConflictReason[] reasons, bool cancel)
		{
			SetAnalysisArgs(files, false, masterFileIndex, actions, false, reasons, false, cancel);
		}
		
		public void SetAnalysisArgs(AbstractFile[] files, bool copyFiles, int masterFileIndex, SynchronizationAction[] actions, bool copyActions, SynchronizationConflictReason[] reasons, bool copyReasons, bool cancel)
		{
			//standard

			Files = (AbstractFile[])Synchronizer.CopyArray(Files, files, copyFiles);
			MasterIndex = masterFileIndex;
			Actions = (SynchronizationAction[])Synchronizer.CopyArray(Actions, actions, copyActions);
			ConflictReasons = (SynchronizationConflictReason[])Synchronizer.CopyArray(ConflictReasons, reasons, copyReasons);
			Cancel = cancel;
		}
		
		public void SetFolderProgressionArgs(AbstractFile currentFile, ArrayList items, SynchronizationOptions options, bool copyOptions, int masterItemIndex, FileSystemItem metaDataItem, ArrayList irrelevantItemIndexes, Filter[] filters, bool copyFilters, bool cancel, bool abort)
		{
			// Abort, IrrelevantItemIndexes and Filters live on this args object, not on the
			// session, so they are set through it.
			FolderSynchronizationProgressionEventArgs temp = this.FolderSynchronizationProgressionArgs;

			File = currentFile;
			// items is an ArrayList here and is passed with an element type; options are cloned
			// only when copyOptions is true, otherwise the caller's instance is shared and later
			// changes to it show through Options.
			Items = (FileSystemItem[])Synchronizer.CopyArray(Items, items, typeof(FileSystemItem));
			Options = copyOptions ? (SynchronizationOptions)options.Clone() : options;

			MasterIndex = masterItemIndex;
			MetaDataItem = metaDataItem;
			temp.IrrelevantItemIndexes = (int[])Synchronizer.CopyArray(temp.IrrelevantItemIndexes, irrelevantItemIndexes, typeof(int));
			temp.Filters = (Filter[])Synchronizer.CopyArray(temp.Filters, filters, copyFilters);
			Cancel = cancel;
			temp.Abort = abort;
		}
		
		public void SetFolderOperationAnalysisArgs(AbstractFolder[] folders, int masterFolderIndex, SynchronizationAction[] actions)
		{
			SetFolderOperationAnalysisArgs(folders, false, masterFolderIndex, actions, false);
		}
		
		public void SetFolderOperationAnalysisArgs(AbstractFolder[] folders, bool copyFolders, int masterFolderIndex, SynchronizationAction[] actions, bool copyActions)
		{
			// MasterIndex now indexes Folders; the same field indexes Files or Items after the
			// other Set calls.
			Folders = (AbstractFolder[]) Synchronizer.CopyArray(Folders, folders, copyFolders);
			MasterIndex = masterFolderIndex;
			Actions = (SynchronizationAction[]) Synchronizer.CopyArray(Actions, actions, copyActions);
		}

		#endregion
		
		public SynchronizationResult SynchronizationResult;
		public string Name;
		public FileSystemItem MetaDataItem;
		public AbstractFile MetaDataFile;
		public DateTime LastSynchronizationDate;
		public bool[] LastIdenticalFiles;
		public object LastSynchronizationChecksums;
		
		protected object SenderInternal;
		public FileSystemItem[] Items;
		public AbstractFile[] Files;
		public AbstractFile[] FilesToCompare;
		public bool[] FilesEqualToMaster;
		public int OriginalMasterIndex;
		/// <summary>
		/// A single index for whichever array the last Set call filled: Files, Items or Folders; -1
		/// means none.
		/// </summary>
		public int MasterIndex;
		public SynchronizationConflictReason[] ConflictReasons;
		public SynchronizationAction[] Actions;
		public AbstractFolder Folder;
		public AbstractFile File;
		public bool ComponentAccessesMetaDataFileData;
		/// <summary>
		/// Shared by every Cancel property of the args types and by ComponentComparesFiles on the
		/// compare args.
		/// </summary>
		public bool Cancel;
		
		protected SynchronizationEvents EventsInternal;
		public object UserData;

		// filesystem events

		public FileSystemEvents FileSystemEvents;
		public object FileSystemEventsUserData;
		public Hashtable[] ProcessedContent;
		public bool IsAFolderSynchronization;
		public XmlReader MetaDataReader;
		public XmlWriter MetaDataWriter;

		public SynchronizationOptions Options;

		/// <summary>
		/// FilesBytes and FilesItems receive the same increments as their AllFiles counterparts;
		/// OnUndoBytesProcessed subtracts FilesBytes.Processed from AllFilesBytes.
		/// </summary>
		public ProgressionInfo FilesBytes;
		public ProgressionInfo AllFilesBytes;
		public ProgressionInfo FilesItems;
		public ProgressionInfo AllFilesItems;
		/// <summary>
		/// The base args expose its negation as IsFirstSynchronization.
		/// </summary>
		public bool HasMetaData;
		public AbstractFolder[] Folders;
		public bool EmptyFolder;
		public SynchronizationMetaDataEventArgs MetaDataSaveArgs;
		public SynchronizationMetaDataLoadEventArgs MetaDataLoadArgs;
		public SynchronizationCompareFileDataEventArgs CompareFileDataArgs;
		public SynchronizationConflictEventArgs ConflictArgs;
		public GetSynchronizationFileFromFolderEventArgs GetFileFromFolderArgs;
		public SynchronizationAnalysisEventArgs AnalysisArgs;
		public FolderSynchronizationProgressionEventArgs FolderSynchronizationProgressionArgs;
		public SynchronizationProgressionEventArgs ProgressionArgs;
		public SynchronizationFolderAnalysisEventArgs FolderAnalysisEventArgs;
	}
}
