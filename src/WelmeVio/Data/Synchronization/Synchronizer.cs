/*
 * Makes a set of files or folders match one master item and can record each run's synchronization
 * date as XML metadata. Every public entry point funnels into the ten-argument Synchronize, which
 * fills in defaults, opens one events session and hands control to DoSynchronize. For files,
 * DoSynchronize runs in order: master selection and filtering, metadata load, conflict detection,
 * action analysis, file operations and metadata save, and session handlers can cancel or change
 * the master between stages. For folders, SynchronizeFolders walks the master folder first and
 * then the others, calling DoSynchronize again for every file and subfolder, so one session, its
 * result flags and its per-folder record of processed files are shared by all those nested runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using WelmeVio.Data.FileSystem;


namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Only static members; SynchronizationResult values are flags OR-ed together by every stage,
	/// so one returned value can report several outcomes at once, such as ItemsSynchronized
	/// together with ConflictsDetected.
	/// </summary>
	public sealed class Synchronizer
	{
		/// <summary>
		/// Private so no instance can be created; all state lives in the session object or in the
		/// static fields at the end of the class.
		/// </summary>
		private Synchronizer()
		{
		}


		/// <summary>
		/// Builds a synchronization from a loose list of parameters of any order and nesting, then
		/// calls the ten-argument Synchronize. Single-valued settings (events, options, master
		/// index, metadata item, user data) keep the last value seen, while items and filters
		/// accumulate. Reset commands discard what came before them, so a reused parameter array
		/// can be amended by appending values.
		/// </summary>
		public static SynchronizationResult EasySynchronize(
			params object[] parameters )
		{

			// No session is created on this path, so no event handler is ever raised.
			if( parameters == null || parameters.Length == 0 )
			{
				return SynchronizationResult.NoActionTaken;
			}

			SynchronizationResult returnValue;
			returnValue = SynchronizationResult.None;


			// These lists are WorkArrayList instances so the ten-argument Synchronize uses them
			// directly instead of copying them.
			WorkArrayList items;
			items = new WorkArrayList();
			WorkArrayList filters;
			filters = new WorkArrayList();
			// Holds either int indexes or FileSystemItem objects, never both: adding one kind
			// clears the list if its first entry is of the other kind, and items are turned into
			// indexes after parsing.
			WorkArrayList irrelevantItemIndexes;
			irrelevantItemIndexes = new WorkArrayList();
			items.Clear();
			filters.Clear();
			irrelevantItemIndexes.Clear();


			FileSystemEvents fileSystemEvents;
			fileSystemEvents = FileSystemEvents.Empty;
			SynchronizationEvents synchronizationEvents;
			synchronizationEvents = SynchronizationEvents.Empty;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = null;
			object synchronizationEventsUserData;
			synchronizationEventsUserData = null;
			SynchronizationOptions options;
			options = SynchronizationOptions.Default;
			FileSystemItem metaDataItem;
			// Used whenever no MetadataItemParameter is given; it is one shared folder created on
			// first use.
			metaDataItem = DefaultMetadataItem;
			int masterIndex;
			// A negative index means no explicit master, and stage 1 then picks the most recently
			// written relevant file.
			masterIndex = -1;
			FileSystemItem subsequentItem;
			// A master given as an item is kept here and resolved to an index only after every
			// item has been collected, so it may appear before the items it names.
			subsequentItem = null;


			Array arrayCast;
			IEnumerable enumerableCast;
			IEnumerator enumerator;
			Stack enumeratorStack;
			Object curObject;
			FileSystemEvents fileSystemEventsCast;
			SynchronizationEvents synchronizationEventsCast;
			SynchronizationOptions optionsCast;
			UserDataParameter userDataCast;
			FileSystemEventsUserDataParameter fileSystemEventsUserDataCast;
			SynchronizationEventsUserDataParameter synchronizationEventsUserDataCast;
			MetadataItemParameter metadataItemCast;
			MasterItemParameter masterItemCast;
			IrrelevantItemsParameter irrelevantItemsCast;


			// First, let's parse all the parameters:
			// A parameter may be a native type (declared in this assembly), a
			// parameter object (ex: UserDataParameter), a command, or an array /
			// enumerable collection that contains more parameters.
			enumeratorStack = null;
			// Nested arrays and collections are walked without recursion by keeping enumerators on
			// a stack. Example: parameters {a, array{b}} pushes the outer enumerator and then the
			// inner one; when the inner one ends it is popped and the outer one is peeked and
			// resumed; when the outer one ends the stack is empty and the loop stops. With no
			// nesting the stack stays null and one pass is made.
			enumerator = parameters.GetEnumerator();
			enumerator.Reset();
			do
			{
				while( enumerator.MoveNext() )
				{
					curObject = enumerator.Current;
					// Null entries are skipped, so a caller may leave optional slots empty.
					if( curObject == null )
					{
						continue;
					}


					if( ( arrayCast = curObject as Array ) != null )
					{
						Type arrayType;
						arrayType = arrayCast.GetType();

						// The runtime type must match exactly. An object[] or an array of a
						// further derived type falls through to the else branch and is walked
						// element by element, which adds the same items one at a time.
						if( arrayType == typeof( FileSystemItem[] )
							|| arrayType == typeof( AbstractFile[] )
							|| arrayType == typeof( AbstractFolder[] ) )
						{
							items.AddRange( arrayCast );
						}
						else if( arrayType == typeof( Filter[] ) )
						{
							filters.AddRange( arrayCast );
						}
						else if( arrayType == typeof( int[] ) )
						{
							// An int[] switches the list to index mode, discarding any
							// FileSystemItem entries collected before.
							if( irrelevantItemIndexes.Count > 0
								&& !( irrelevantItemIndexes[ 0 ] is int ) )
							{
								irrelevantItemIndexes.Clear();
							}

							irrelevantItemIndexes.AddRange( arrayCast );
						}
						else
						{
							// The first nesting also saves the outer enumerator so it can be
							// resumed after the nested one is exhausted.
							if( enumeratorStack == null )
							{
								enumeratorStack = new Stack( 2 );
								enumeratorStack.Push( enumerator );
							}

							enumerator = arrayCast.GetEnumerator();
							enumerator.Reset();
							enumeratorStack.Push( enumerator );
						}

						continue;
					}

					if( curObject is AbstractFile )
					{
						items.Add( curObject );
						continue;
					}

					if( curObject is AbstractFolder )
					{
						items.Add( curObject );
						continue;
					}

					if( curObject is Filter )
					{
						filters.Add( curObject );
						continue;
					}

					if( ( fileSystemEventsCast = curObject as FileSystemEvents ) != null )
					{
						fileSystemEvents = fileSystemEventsCast;
						continue;
					}

					if( ( synchronizationEventsCast = curObject as SynchronizationEvents )
						!= null )
					{
						synchronizationEvents = synchronizationEventsCast;
						continue;
					}

					if( ( optionsCast = curObject as SynchronizationOptions ) != null )
					{
						options = optionsCast;
						continue;
					}

					// A bare int is a master index; a later int, or a MasterItemParameter with a
					// non-negative index, replaces it.
					if( curObject is int )
					{
						masterIndex = (int)curObject;
						continue;
					}

					// Sets both user data values; a later FileSystemEventsUserDataParameter or
					// SynchronizationEventsUserDataParameter overrides only its own side.
					if( ( userDataCast = curObject as UserDataParameter ) != null )
					{
						fileSystemEventsUserData = userDataCast.UserData;
						synchronizationEventsUserData = userDataCast.UserData;
						continue;
					}

					if( ( fileSystemEventsUserDataCast =
						curObject as FileSystemEventsUserDataParameter ) != null )
					{
						fileSystemEventsUserData = fileSystemEventsUserDataCast.UserData;
						continue;
					}

					if( ( synchronizationEventsUserDataCast =
						curObject as SynchronizationEventsUserDataParameter ) != null )
					{
						synchronizationEventsUserData = synchronizationEventsUserDataCast.UserData;
						continue;
					}

					if( ( metadataItemCast = curObject as MetadataItemParameter ) != null )
					{
						metaDataItem = metadataItemCast.Item;
						continue;
					}

					if( ( masterItemCast = curObject as MasterItemParameter ) != null )
					{
						// A non-negative Index wins immediately; otherwise the Item is kept and
						// resolved against the item list after parsing, and is ignored if an index
						// was already set.
						if( masterItemCast.Index >= 0 )
						{
							masterIndex = masterItemCast.Index;
						}
						else
						{
							subsequentItem = masterItemCast.Item;
						}
						continue;
					}

					if( ( irrelevantItemsCast = curObject as IrrelevantItemsParameter ) != null )
					{
						// The parameter carries either Indexes or Items; each branch first empties
						// the list if it currently holds the other kind.
						if( irrelevantItemsCast.Indexes != null )
						{
							if( irrelevantItemIndexes.Count > 0
								&& !( irrelevantItemIndexes[ 0 ] is int ) )
							{
								irrelevantItemIndexes.Clear();
							}

							irrelevantItemIndexes.AddRange( (ICollection)irrelevantItemsCast.Indexes );
						}
						else
						{
							if( irrelevantItemIndexes.Count > 0
								&& !( irrelevantItemIndexes[ 0 ] is FileSystemItem ) )
							{
								irrelevantItemIndexes.Clear();
							}

							irrelevantItemIndexes.AddRange( (ICollection)irrelevantItemsCast.Items );
						}
						continue;
					}

					// Commands are matched by reference to the shared instances on
					// SynchronizeCommandParameter, so only those exact objects act as commands.
					if( curObject == SynchronizeCommandParameter.ResetItemList )
					{
						items.Clear();
						continue;
					}

					if( curObject == SynchronizeCommandParameter.ResetFilterList )
					{
						filters.Clear();
						continue;
					}

					if( curObject == SynchronizeCommandParameter.ResetIrrelevantItemIndexList )
					{
						irrelevantItemIndexes.Clear();
						continue;
					}

					// Restores every value to what it was before parsing began, so everything
					// before this command is discarded.
					if( curObject == SynchronizeCommandParameter.ResetParameters )
					{
						items.Clear();
						filters.Clear();
						irrelevantItemIndexes.Clear();
						fileSystemEvents = FileSystemEvents.Empty;
						synchronizationEvents = SynchronizationEvents.Empty;
						fileSystemEventsUserData = null;
						synchronizationEventsUserData = null;
						options = SynchronizationOptions.Default;
						metaDataItem = DefaultMetadataItem;
						masterIndex = -1;
						subsequentItem = null;
						continue;
					}

					// Checked after all typed cases so that a recognized parameter object is never
					// walked as a collection. A string is also IEnumerable, so it is walked into
					// chars, and the first char then reaches the exception below.
					if( ( enumerableCast = curObject as IEnumerable ) != null )
					{
						if( enumeratorStack == null )
						{
							enumeratorStack = new Stack( 2 );
							enumeratorStack.Push( enumerator );
						}

						enumerator = enumerableCast.GetEnumerator();
						enumerator.Reset();
						enumeratorStack.Push( enumerator );

						continue;
					}

					// Any value not matched above stops parsing, so no session is created and
					// nothing is synchronized.
					throw new ArgumentException(
						"The synchronize parameter array contains an unrecognized type.",
						"parameters" );
				}

				// Drops the finished enumerator and resumes its parent; when the outermost one is
				// popped the stack becomes empty and the do loop ends.
				if( enumeratorStack != null )
				{
					enumeratorStack.Pop();
					if( enumeratorStack.Count > 0 )
					{
						enumerator = (IEnumerator)enumeratorStack.Peek();
					}
				}
			}
			while( enumeratorStack != null
				&& enumeratorStack.Count > 0 );


			// An item master is only resolved when no index was given; when it is absent from the
			// list the flag is set and the index stays negative, so stage 1 picks the latest file.
			if( masterIndex < 0 && subsequentItem != null )
			{
				masterIndex = LastIndexOf(
					items,
					subsequentItem );
				if( masterIndex < 0 )
				{
					returnValue |= SynchronizationResult.MasterItemNotFound;
				}
			}


			// Here we go...
			if( irrelevantItemIndexes.Count > 0
				&& irrelevantItemIndexes[ 0 ] is FileSystemItem )
			{
				// Item entries are turned into their last matching position in the item list. The
				// walk runs backward so RemoveAt on an unmatched entry does not shift entries not
				// yet visited.
				for( int i = irrelevantItemIndexes.Count - 1; i >= 0; i-- )
				{
					FileSystemItem subItem;
					subItem = (FileSystemItem)irrelevantItemIndexes[ i ];
					int subIndex;
					if( ( subIndex = LastIndexOf(
						items,
						subItem ) ) >= 0 )
					{
						irrelevantItemIndexes[ i ] = subIndex;
					}
					else
					{
						irrelevantItemIndexes.RemoveAt( i );
						returnValue |=
							SynchronizationResult.IrrelevantItemNotFound;
					}
				}
			}


			// The filters are turned into a typed Filter[]; an empty list gives an empty array,
			// not null.
			returnValue |= Synchronize(
				fileSystemEvents,
				fileSystemEventsUserData,
				synchronizationEvents,
				synchronizationEventsUserData,
				options,
				masterIndex,
				metaDataItem,
				items,
				irrelevantItemIndexes,
				(Filter[])filters.ToArray( typeof( Filter ) ) );


			// Report a return value:
			return returnValue;
		}


		/// <summary>
		/// Default events, options and metadata location, no irrelevant items, and a master chosen
		/// automatically as the latest file.
		/// </summary>
		public static SynchronizationResult Synchronize(
			Filter[] filters,
			params FileSystemItem[] items )
		{
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = FileSystemEvents.Empty;
			SynchronizationEvents synchronizationEvents;
			synchronizationEvents = SynchronizationEvents.Empty;
			SynchronizationOptions options;
			options = SynchronizationOptions.Default;
			FileSystemItem metaDataItem;
			metaDataItem = DefaultMetadataItem;


			return Synchronize(
				fileSystemEvents,
				null,
				synchronizationEvents,
				null,
				options,
				-1,
				metaDataItem,
				items,
				null,
				filters );
		}


		/// <summary>
		/// Like the simpler overload but with caller events and user data; the master is still
		/// chosen automatically.
		/// </summary>
		public static SynchronizationResult Synchronize(
			FileSystemEvents fileSystemEvents,
			object fileSystemEventsUserData,
			SynchronizationEvents synchronizationEvents,
			object synchronizationEventsUserData,
			Filter[] filters,
			params FileSystemItem[] items )
		{
			SynchronizationOptions options;
			options = SynchronizationOptions.Default;
			FileSystemItem metaDataItem;
			metaDataItem = DefaultMetadataItem;


			return Synchronize(
				fileSystemEvents,
				fileSystemEventsUserData,
				synchronizationEvents,
				synchronizationEventsUserData,
				options,
				-1,
				metaDataItem,
				items,
				null,
				filters );
		}


		/// <summary>
		/// Default events and options with an explicit master index; an index past the end is reset
		/// in DoSynchronize and reported as MasterItemNotFound.
		/// </summary>
		public static SynchronizationResult Synchronize(
			Filter[] filters,
			int masterItemIndex,
			params FileSystemItem[] items )
		{
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = FileSystemEvents.Empty;
			SynchronizationEvents synchronizationEvents;
			synchronizationEvents = SynchronizationEvents.Empty;
			SynchronizationOptions options;
			options = SynchronizationOptions.Default;
			FileSystemItem metaDataItem;
			metaDataItem = DefaultMetadataItem;


			return Synchronize(
				fileSystemEvents,
				null,
				synchronizationEvents,
				null,
				options,
				masterItemIndex,
				metaDataItem,
				items,
				null,
				filters );
		}


		/// <summary>
		/// Caller events and user data with an explicit master index; options and metadata location
		/// are the defaults.
		/// </summary>
		public static SynchronizationResult Synchronize(
			FileSystemEvents fileSystemEvents,
			object fileSystemEventsUserData,
			SynchronizationEvents synchronizationEvents,
			object synchronizationEventsUserData,
			Filter[] filters,
			int masterItemIndex,
			params FileSystemItem[] items )
		{
			SynchronizationOptions options;
			options = SynchronizationOptions.Default;
			FileSystemItem metaDataItem;
			metaDataItem = DefaultMetadataItem;


			return Synchronize(
				fileSystemEvents,
				fileSystemEventsUserData,
				synchronizationEvents,
				synchronizationEventsUserData,
				options,
				masterItemIndex,
				metaDataItem,
				items,
				null,
				filters );
		}


		/// <summary>
		/// Names the master as an item instead of an index and forwards with empty events and no
		/// user data.
		/// </summary>
		public static SynchronizationResult Synchronize(
			FileSystemItem masterItem,
			SynchronizationOptions options,
			Filter[] filters,
			params FileSystemItem[] items )
		{
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = FileSystemEvents.Empty;
			SynchronizationEvents synchronizationEvents;
			synchronizationEvents = SynchronizationEvents.Empty;

			return Synchronize(
				fileSystemEvents,
				null,
				synchronizationEvents,
				null,
				masterItem,
				options,
				filters,
				items );
		}


		/// <summary>
		/// Resolves masterItem to its last position in items with LastIndexOf; when it is absent
		/// MasterItemNotFound is added and the master is chosen automatically as the latest file.
		/// </summary>
		public static SynchronizationResult Synchronize(
			FileSystemEvents fileSystemEvents,
			object fileSystemEventsUserData,
			SynchronizationEvents synchronizationEvents,
			object synchronizationEventsUserData,
			FileSystemItem masterItem,
			SynchronizationOptions options,
			Filter[] filters,
			params FileSystemItem[] items )
		{
			FileSystemItem metaDataItem;
			metaDataItem = DefaultMetadataItem;

			int masterItemIndex;
			masterItemIndex = -1;

			SynchronizationResult returnValue;
			returnValue = SynchronizationResult.None;




			// With no masterItem the index stays -1, which also means automatic master selection.
			if( items != null && masterItem != null )
			{
				if( ( masterItemIndex =
					LastIndexOf(
						items,
						masterItem ) ) < 0 )
				{
					returnValue |= SynchronizationResult.MasterItemNotFound;
				}
			}


			returnValue |=
				Synchronize(
					fileSystemEvents,
					fileSystemEventsUserData,
					synchronizationEvents,
					synchronizationEventsUserData,
					options,
					masterItemIndex,
					metaDataItem,
					items,
					null,
					filters );


			// Report a return value:
			return returnValue;
		}


		/// <summary>
		/// Central entry point: replaces null arguments with defaults, copies caller lists into
		/// private work lists, sorts the irrelevant indexes ascending, opens a session and runs
		/// DoSynchronize. The ascending sort is needed because RemoveItemFromWorkList stops at the
		/// first index below the removed one.
		/// </summary>
		public static SynchronizationResult Synchronize(
			FileSystemEvents fileSystemEvents,
			object fileSystemEventsUserData,
			SynchronizationEvents synchronizationEvents,
			object synchronizationEventsUserData,
			SynchronizationOptions options,
			int masterItemIndex,
			FileSystemItem metaDataItem,
			IList items,
			IList irrelevantItemIndexes,
			Filter[] filters )
		{
			SynchronizationResult returnValue;
			returnValue = SynchronizationResult.None;


			// Let's make sure we have every parameter we need:
			if( fileSystemEvents == null )
			{
				fileSystemEvents = FileSystemEvents.Empty;
			}

			if( synchronizationEvents == null )
			{
				synchronizationEvents = SynchronizationEvents.Empty;
			}

			WorkArrayList workItems;
			// A list that is not already a WorkArrayList, which is any caller list since the type
			// is private, is copied, so the stages below never change the caller's list; a null
			// list becomes an empty one.
			if( ( workItems = items as WorkArrayList ) == null )
			{
				if( items != null )
				{
					workItems = new WorkArrayList( items );
				}
				else
				{
					workItems = new WorkArrayList( 1 );
				}
			}
			WorkArrayList workIrrelevantItemIndexes;
			if( ( workIrrelevantItemIndexes = irrelevantItemIndexes
				as WorkArrayList ) == null )
			{
				if( irrelevantItemIndexes != null )
				{
					workIrrelevantItemIndexes =
						new WorkArrayList( irrelevantItemIndexes );
				}
				else
				{
					workIrrelevantItemIndexes = new WorkArrayList( 1 );
				}
			}


			if( options == null )
			{
				options = SynchronizationOptions.Default;
			}

			if( filters == null )
			{
				// A null filter array becomes empty so later code can pass it on without checks.
				filters = new Filter[ 0 ];
			}


			// IrrelevantItemIndexes must be in ascending order:
			workIrrelevantItemIndexes.Sort( ascendingIntComparer );


			// Every Synchronize method is fine until this point.
			// Let's do the instantiation of SynchronizationEventsSession now:
			SynchronizationEventsSession session;
			// The session carries the events, user data, options clone, results and reusable event
			// argument objects through every stage and every nested DoSynchronize call.
			session = synchronizationEvents.CreateSession(
				fileSystemEvents,
				fileSystemEventsUserData,
				null,
				synchronizationEventsUserData );
			// The AllFiles counters are zeroed once per top-level call, while each DoSynchronize
			// resets only the per-run Files counters.
			session.AllFilesItems.Processed = 0;
			session.AllFilesItems.Total = 0;
			session.AllFilesBytes.Processed = 0;
			session.AllFilesBytes.Total = 0;


			// Head towards our internal routine:
			returnValue |= DoSynchronize(
				session,
				options,
				masterItemIndex,
				metaDataItem,
				workItems,
				workIrrelevantItemIndexes,
				filters );


			// Raised once after the whole run, including all nested folder runs.
			session.OnCompleted();


			// Report a return value:
			return returnValue;
		}






		/// <summary>
		/// Runs one synchronization over the work list using the shared session. Files go through
		/// stages 1 to 5; folders go to SynchronizeFolders at top level or to
		/// SynchronizeFolderEntities when already inside a folder synchronization. Returns the
		/// session's accumulated result flags.
		/// </summary>
		private static SynchronizationResult DoSynchronize(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterItemIndex,
			FileSystemItem metaDataItem,
			WorkArrayList workItems,
			WorkArrayList workIrrelevantItemIndexes,
			Filter[] filters )
		{
			bool keepGoing;
			keepGoing = true;
			bool retry;
			AbstractFile[] workArrayCast;
			int workCount;
			workCount = workItems.Count;


			// Make sure masterItemIndex is valid:
			if( masterItemIndex >= workCount )
			{
				// Example: with 3 items an index of 3 or more becomes -1, so a master is chosen
				// automatically and MasterItemNotFound is reported.
				masterItemIndex = -1;
				session.SynchronizationResult |=
					SynchronizationResult.MasterItemNotFound;
			}


			// Let's give the events the clones of the options:
			session.Options = (SynchronizationOptions)options.Clone();


			// Let's initialize our session:
			session.FilesItems.Processed = 0;
			session.FilesItems.Total = 0;
			session.FilesBytes.Processed = 0;
			session.FilesBytes.Total = 0;


			// First stage: Master item selection
			DateTime masterItemLastModifiedDateTime;
			bool allFolder;

			bool originalMasterItemLocked;
			// Remembers whether the caller fixed the master before stage 1 can change the index.
			originalMasterItemLocked = ( masterItemIndex >= 0 );

			// Stage 1 filters and refreshes the items, may replace folders with files, names the
			// session from a checksum, and returns the master index, possibly shifted or newly
			// chosen.
			masterItemIndex = Stage1MasterItem(
				session,
				session.Options,
				metaDataItem,
				workItems,
				workIrrelevantItemIndexes,
				masterItemIndex,
				out allFolder,
				out keepGoing,
				filters );


			// If we are to abort now, we just return
			if( !keepGoing )
			{
				session.SynchronizationResult |=
					SynchronizationResult.Canceled;
				return session.SynchronizationResult;
			}


			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			// Is this a folder or a file operation?
			if( allFolder == false )
			{
				// FileSynchronization is added only when this is not a nested file run inside a
				// folder synchronization.
				if( ( session.SynchronizationResult
					& SynchronizationResult.FolderSynchronization ) == 0 )
				{
					session.SynchronizationResult |=
						SynchronizationResult.FileSynchronization;
				}


				// second stage: metadata load
				// this serves to know the last synchronization date
				if( options.UseMetaData
					&& session.Name.Length > 0
					&& workItems.Count > 1 )
				{
					// Metadata needs a non-empty session name, which stage 1 derives from the file
					// set, and at least two items, since a single item has nothing to compare.
					keepGoing = LoadMetaData(
						session,
						session.Options,
						metaDataItem );

					if( !keepGoing )
					{
						session.SynchronizationResult |=
							SynchronizationResult.Canceled;
						return session.SynchronizationResult;
					}
				}


				// Prepare some common variables for all file items stages:
				workArrayCast =
					(AbstractFile[])
					workItems.ToArray( typeof( AbstractFile ) );

				// The cast into AbstractFile[] requires every entry to be a file; stage 1 has
				// already replaced each folder with a file or removed it.
				workCount = workArrayCast.Length;

				SynchronizationConflictReason[] workConflictReasons;
				// These three arrays are parallel to workArrayCast and are filled by stage 2 and
				// stage 3.
				workConflictReasons = new SynchronizationConflictReason[ workCount ];
				SynchronizationAction[] workActions;
				workActions = new SynchronizationAction[ workCount ];
				bool[] workDataEqualToMaster;
				workDataEqualToMaster = new bool[ workCount ];


				// third stage: (user) conflict resolution



				// Since the analysis stage may raise events, we could receive a message by
				// the user to change the master item
				// In this case we go back to the conflict resolution
				// and from then on, re-proceed to the next stages.
				bool conflictChangedMasterItem = false;
				// Repeats conflict resolution and analysis as long as the analysis handler changed
				// the master and the returned value is false.
				do
				{
					masterItemIndex = Stage2ConflictResolution(
						session,
						session.Options,
						workArrayCast,
						masterItemIndex,
						originalMasterItemLocked,
						workConflictReasons,
						workActions,
						workDataEqualToMaster,
						out keepGoing );

					if( !keepGoing )
					{
						session.SynchronizationResult |=
							SynchronizationResult.Canceled;
						return session.SynchronizationResult;
					}


					// Holds the date read from metadata, or DateTime.MaxValue when none was
					// loaded, and is handed to stages 3 and 4.
					masterItemLastModifiedDateTime =
						session.LastSynchronizationDate;

					// The returned value is what OnAnalysis returned, or false when no analysis
					// handler is attached; a true value skips stages 4 and 5 and marks the run
					// Canceled. The out flag reports that the handler chose a different master
					// index.
					retry =
						Stage3Analysis(
						session,
						session.Options,
						workArrayCast,
						masterItemIndex,
						masterItemLastModifiedDateTime,
						workActions,
						workConflictReasons,
						workDataEqualToMaster,
						out keepGoing,
						out conflictChangedMasterItem );

					if( conflictChangedMasterItem )
					{
						// The new master is read back from the analysis arguments before conflict
						// resolution runs again.
						masterItemIndex = session.AnalysisArgs.MasterFileIndex;
					}
				}
				while( !retry && conflictChangedMasterItem );



				// fourth stage: file operations
				if( !retry )
				{
					// Uses the master index left by the last loop pass together with the actions
					// and reasons filled in by stages 2 and 3.
					Stage4FileOperations(
						session,
						session.Options,
						workArrayCast,
						masterItemIndex,
						masterItemLastModifiedDateTime,
						workActions,
						workConflictReasons );


					// fifth stage: update the LastSynchronizationDate metadata
					if( !session.Options.PreviewOnly
						&& session.Options.UseMetaData
						&& session.Name.Length > 0
						&& workArrayCast.Length > 1 )
					{
						// Metadata is written only for a real run, and the date written is the one
						// stage 4 has just stored on the session.
						SaveMetaData(
							session,
							session.Options,
							metaDataItem,
							allFolder );
					}
				}


				// If we are to abort now, we just return
				if( retry )
				{
					// Reports the run as canceled; no file was touched.
					session.SynchronizationResult |=
						SynchronizationResult.Canceled;
				}


				return session.SynchronizationResult;
			}
			else
			{
				// No need to call SynchronizeFolders() again once
				// a folder synchronization is going on.
				if( !session.IsAFolderSynchronization )
				{
					// Marks the session as a folder run so that nested DoSynchronize calls on
					// folder lists go to SynchronizeFolderEntities instead of coming back here.
					SynchronizeFolders(
						session,
						options,
						masterItemIndex,
						metaDataItem,
						workItems,
						workIrrelevantItemIndexes,
						filters );


					// It's possible that the folders files' synchronizations
					// raised some issues, we must filter them out
					session.SynchronizationResult &=
						~(
						SynchronizationResult.SomeItemsFiltered
						| SynchronizationResult.SomeActionsSuspended );


					// We must update the NoActionTaken field carefully, too.
					if( ( ( session.SynchronizationResult
						& ( SynchronizationResult.ItemsSynchronized
						| SynchronizationResult.NoActionTaken ) )
						== ( SynchronizationResult.ItemsSynchronized
						| SynchronizationResult.NoActionTaken ) ) )
					{
						// Nested file runs may each set NoActionTaken. Example: one subfolder had
						// files copied (ItemsSynchronized) and another had nothing to do
						// (NoActionTaken); only ItemsSynchronized remains.
						session.SynchronizationResult &=
							~SynchronizationResult.NoActionTaken;
					}
				}
				else
				{
					// A nested run on matching subfolders: creates or deletes the folders
					// themselves.
					SynchronizeFolderEntities(
						session,
						session.Options,
						masterItemIndex,
						metaDataItem,
						workItems,
						workIrrelevantItemIndexes,
						filters );
				}

				return session.SynchronizationResult;
			}
		}






		/// <summary>
		/// Synchronizes folder trees by running the master folder's contents first and then, under
		/// some options, the other folders' contents. Each file found becomes its own nested
		/// DoSynchronize, and per-folder tables keep a file from being synchronized twice.
		/// </summary>
		private static void SynchronizeFolders(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterFolderIndex,
			FileSystemItem metaDataItem,
			WorkArrayList folders,
			WorkArrayList workIrrelevantItemIndexes,
			Filter[] filters )
		{
			// Set before any nested call so that DoSynchronize sends folder lists to
			// SynchronizeFolderEntities while this tree walk is running.
			session.IsAFolderSynchronization = true;
			session.SynchronizationResult |=
				SynchronizationResult.FolderSynchronization;

			bool abort;


			// Prepare common variables:
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			int count;
			count = folders.Count;
			WorkArrayList workArrayList;
			// One list reused by every nested per-file run to hold that run's items.
			workArrayList = new WorkArrayList( count );

			int originalMasterFolder;
			originalMasterFolder = masterFolderIndex;
			if( masterFolderIndex < 0 )
			{
				// With no explicit master folder, folder 0 is walked first, but -1 is still passed
				// on, so each file's master is chosen as its latest version.
				masterFolderIndex = 0;
			}


			// We must itemize what folder contents has been proceeded:
			session.ProcessedContent = new Hashtable[ count ];
			Hashtable[] processedContent;
			processedContent = session.ProcessedContent;
			// One table per folder, indexed like folders; stage 4 records there each file's full
			// name, so a file already handled from another folder's pass is skipped when its own
			// folder is walked.
			for( int i = processedContent.Length - 1; i >= 0; i-- )
			{
				processedContent[ i ] = new Hashtable();
			}


			// There is a special case: master folder
			// We must process the master folder first.
			SynchronizeFolder(
				session,
				options,
				originalMasterFolder,
				metaDataItem,
				filters,
				(IList)folders,
				workArrayList,
				workIrrelevantItemIndexes,
				(AbstractFolder)folders[ masterFolderIndex ],
				masterFolderIndex,
				processedContent[ masterFolderIndex ],
				out abort );

			if( abort )
			{
				session.SynchronizationResult |=
					SynchronizationResult.Canceled;
				return;
			}



			// With an explicit master, files found only in another folder have a missing master
			// counterpart, so stage 3 would only delete or suspend them; the other folders are
			// walked only when one of these options or an automatic master calls for it.
			if( options.ProcessUnnecessaryFolders
				|| originalMasterFolder < 0
				|| options.AllowDeletions )
			{
				// Past the first folder, all folders are treated in the same way.
				for( int i = 0 ; i < count ; i++ )
				{
					if( i != masterFolderIndex )
					{
						SynchronizeFolder(
							session,
							options,
							originalMasterFolder,
							metaDataItem,
							filters,
							(IList)folders,
							workArrayList,
							workIrrelevantItemIndexes,
							(AbstractFolder)folders[ i ],
							i,
							processedContent[ i ],
							out abort );

						if( abort )
						{
							session.SynchronizationResult |=
								SynchronizationResult.Canceled;
							return;
						}
					}
				}
			}
		}






		/// <summary>
		/// Synchronizes the contents of one root folder: files of each subfolder when recursion is
		/// on, then the folder's own files. Sets abort when a progression handler asks to stop.
		/// </summary>
		private static void SynchronizeFolder(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterItemIndex,
			FileSystemItem metaDataItem,
			Filter[] filters,
			IList folders,
			WorkArrayList workArrayList,
			WorkArrayList workIrrelevantItemIndexes,
			AbstractFolder folder,
			int folderIndex,
			Hashtable processedContent,
			out bool abort )
		{
			// Proceed with the selected folder:
			abort = false;


			// Prepare common variables:
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			if( folder.Exists )
			{
				int i;

				// Subfolder files are handled before the folder's own files, and each subfolder's
				// files are fetched without recursing into deeper levels.
				if( options.RecurseIntoSubFolders == true )
				{
					AbstractFolder[] subFolders;
					subFolders =
						folder.GetFolders(
							fileSystemEvents,
							fileSystemEventsUserData,
							true,
							filters );

					// Walks the returned subfolders from last to first and stops at the first
					// abort.
					for( i = subFolders.Length - 1; i >= 0; i-- )
					{
						AbstractFile[] subFiles;
						subFiles =
							subFolders[ i ].GetFiles(
								fileSystemEvents,
								fileSystemEventsUserData,
								false,
								filters );

						SynchronizeFolderFiles(
							session,
							options,
							masterItemIndex,
							metaDataItem,
							filters,
							folders,
							workArrayList,
							workIrrelevantItemIndexes,
							folderIndex,
							subFolders[ i ],
							subFiles,
							processedContent,
							out abort );

						if( abort )
						{
							return;
						}
					}
				}

				// The root folder's own files; abort from this call goes straight back to the
				// caller.
				AbstractFile[] files;
				files =
					folder.GetFiles(
						fileSystemEvents,
						fileSystemEventsUserData,
						false,
						filters );

				SynchronizeFolderFiles(
					session,
					options,
					masterItemIndex,
					metaDataItem,
					filters,
					folders,
					workArrayList,
					workIrrelevantItemIndexes,
					folderIndex,
					folder,
					files,
					processedContent,
					out abort );
			}
			else
			{
				// A missing root folder is not created here; the run just reports that nothing was
				// done for it.
				session.SynchronizationResult |=
					SynchronizationResult.NoActionTaken;
			}
		}






		/// <summary>
		/// Synchronizes the files of one folder against the same relative folder under every root.
		/// For each file not yet processed it builds an item list of the matching folders with the
		/// file in its own root's slot, then runs DoSynchronize. Afterwards, for a subfolder, it
		/// runs DoSynchronize on the matching folders so they are created or deleted.
		/// </summary>
		private static void SynchronizeFolderFiles(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterItemIndex,
			FileSystemItem metaDataItem,
			Filter[] filters,
			IList folders,
			WorkArrayList workArrayList,
			WorkArrayList workIrrelevantItemIndexes,
			int processingIndex,
			AbstractFolder folder,
			AbstractFile[] files,
			Hashtable processedContent,
			out bool abort )
		{
			// Prepare common variables:
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			abort = false;


			// Get the path of the folder relative to the processed folder:
			WorkArrayList folderFileWorkArrayList;
			// Starts as a copy of the root folders and, for a subfolder, becomes the matching
			// subfolder under each root.
			folderFileWorkArrayList = new WorkArrayList( folders );
			string path;
			path = string.Empty;
			AbstractFolder ancestorFolder;
			ancestorFolder = folder;
			AbstractFolder folderToBeProcessed;
			folderToBeProcessed = (AbstractFolder)folders[ processingIndex ];
			// Builds the path from folder up to its root. Example: root R and folder R\a\b: first
			// pass gives "b", second gives "a\b", then R matches and the walk stops. If no
			// ancestor matches the root, the walk climbs until ParentFolder is null.
			while( ( ancestorFolder != null )
				&& ( !ancestorFolder.IsSameAs( folderToBeProcessed ) ) )
			{
				path = Path.Combine(
					ancestorFolder.Name,
					path );
				ancestorFolder = ancestorFolder.ParentFolder;
			}



			// If we don't have a path difference, the folder itself
			// is what we're processing
			if( path.Length > 0 )
			{
				// Calculate a path for the other specified sources
				int i;
				// Each root is replaced by its folder at the same relative path; this list is also
				// used for the folder creation or deletion run at the end.
				for( i = folderFileWorkArrayList.Count - 1; i >= 0; i-- )
				{
					// We MUST change the subitem here, since it is used later
					folderToBeProcessed =
						(AbstractFolder)folderFileWorkArrayList[ i ];
					folderToBeProcessed =
						folderToBeProcessed.GetFolder( path );
					folderFileWorkArrayList[ i ] = folderToBeProcessed;
				}
			}


			FolderSynchronizationProgressionEventArgs args;
			args = session.FolderSynchronizationProgressionArgs;

			int c, d;
			// Files are handled in the order GetFiles returned them.
			for( c = 0, d = files.Length ; c < d ; c++ )
			{
				AbstractFile file;
				file = files[ c ];

				// Skips files that stage 4 of an earlier run already marked under this folder's
				// index.
				if( !processedContent.ContainsKey( file.FullName ) )
				{
					// Example with three roots and processingIndex 1: the list becomes {folder0,
					// file, folder2}, and stage 1, seeing files mixed with folders, swaps each
					// folder for the file of the same name inside it.
					workArrayList.Clear();
					workArrayList.AddRange( folderFileWorkArrayList );
					workArrayList[ processingIndex ] = file;

					// A progression handler sees the planned run first and may change items,
					// options, master, metadata location, irrelevant indexes or filters, skip this
					// file with Cancel, or stop the whole walk with Abort.
					if( session.SynchronizationEvents.WantsFolderSynchronizationProgression )
					{
						// Call the preview event
						session.SetFolderProgressionArgs(
							file,
							workArrayList,
							options,
							true,
							masterItemIndex,
							metaDataItem,
							workIrrelevantItemIndexes,
							filters,
							false,
							false,
							false );

						session.OnFolderSynchronizationProgression();

						abort = args.Abort;

						workArrayList.Clear();
						workArrayList.AddRange( args.Items );
						// The handler's irrelevant indexes replace the shared list, which later
						// files and folder runs keep using.
						workIrrelevantItemIndexes.Clear();
						workIrrelevantItemIndexes.AddRange( args.IrrelevantItemIndexes);

						// A skipped or aborted file is not synchronized, but OnCompleted is still
						// raised below.
						if( !args.Cancel && !args.Abort )
						{
							DoSynchronize(
								session,
								args.Options,
								args.MasterItemIndex,
								args.MetaDataItem,
								workArrayList,
								workIrrelevantItemIndexes,
								args.Filters );
						}
					}
					else
					{
						DoSynchronize(
							session,
							options,
							masterItemIndex,
							metaDataItem,
							workArrayList,
							workIrrelevantItemIndexes,
							filters );
					}


					// Raised after each file's run whether or not it was synchronized.
					session.OnCompleted();

					if( abort )
					{
						return;
					}
				}
			}


			// The root folder itself is not created or deleted here; only subfolders found below a
			// root are.
			if( path.Length > 0 )
			{
				// Once the files have been synchronized, create or delete the folders themselves
				session.EmptyFolder = ( files.Length == 0 );
				DoSynchronize(
					session,
					options,
					masterItemIndex,
					metaDataItem,
					folderFileWorkArrayList,
					workIrrelevantItemIndexes,
					filters );
			}
		}






		/// <summary>
		/// Decides and carries out creation or deletion of matching folders: if the master folder
		/// is missing the others are deleted, otherwise any missing folder is created. With no
		/// master index, missing folders are always created. Options can turn these into suspended
		/// actions, and PreviewOnly only reports them.
		/// </summary>
		private static void SynchronizeFolderEntities(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterItemIndex,
			FileSystemItem metaDataItem,
			WorkArrayList workItems,
			WorkArrayList workIrrelevantItemIndexes,
			Filter[] filters )
		{
			// Prepare common variables:
			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			AbstractFolder masterItem, processedItem;
			SynchronizationAction masterAction;
			AbstractFolder[] folders;
			SynchronizationAction[] actions;
			bool suggestRetry;
			suggestRetry = false;


			bool retry;
			retry = false;

			do
			{
				// Creation is assumed unless an existing master index points to a missing folder.
				masterAction = SynchronizationAction.CreateOrOverwriteWithMaster;
				suggestRetry = false;
				if( masterItemIndex >= 0 )
				{
					masterItem = (AbstractFolder)workItems[ masterItemIndex ];
					if( !masterItem.Exists )
					{
						masterAction = SynchronizationAction.Delete;
					}
				}


				int count;
				count = workItems.Count;
				folders = null;
				// dest is null, so CopyArray always builds a new AbstractFolder[] from the list.
				folders = (AbstractFolder[])CopyArray(
					folders,
					workItems,
					typeof( AbstractFolder ) );

				actions = new SynchronizationAction[ count ];
				// Entries left at the default value take no action; only folders that differ from
				// the master in existence get one.
				for( int i = folders.Length - 1 ; i >= 0 ; i-- )
				{
					if( i == masterItemIndex )
					{
						actions[ i ] = SynchronizationAction.None;
					}
					else
					{
						processedItem = folders[ i ];
						if( masterAction == SynchronizationAction.Delete )
						{
							if( processedItem.Exists )
							{
								suggestRetry = true;
								actions[ i ] =
									options.AllowDeletions
									? SynchronizationAction.Delete
									: SynchronizationAction.SuspendedDelete;
							}
						}
						else
						{
							if( !processedItem.Exists )
							{
								suggestRetry = true;
								actions[ i ] =
									options.AllowCreations
									? SynchronizationAction.CreateOrOverwriteWithMaster
									: SynchronizationAction.SuspendedCreateOrOverwrite;
							}
						}
					}
				}


				// An empty folder still raises the analysis event, even when every folder already
				// matches.
				if( !suggestRetry && session.EmptyFolder == true )
				{
					suggestRetry = true;
				}


				// The handler can see and change the actions array before it is run. Since retry
				// is false on both paths, the loop body runs once.
				if( suggestRetry == true )
				{
					// Call the event
					session.SetFolderOperationAnalysisArgs(
						folders,
						true,
						masterItemIndex,
						actions,
						false );
					session.OnFolderOperationAnalysis();
					retry = false;
				}
			}
			while( retry );


			// From here suggestRetry records whether any folder action was carried out or
			// previewed.
			suggestRetry = false;
			bool previewOnly;
			if( ( previewOnly = session.Options.PreviewOnly ) == true )
			{
				session.SynchronizationResult |=
					SynchronizationResult.Preview;
			}


			// Actions are run from first to last; creations and deletions are reported even in
			// preview mode, where no folder is touched.
			for( int i = 0, count = actions.Length ; i < count ; i++ )
			{
				masterAction = actions[ i ];
				if( masterAction == SynchronizationAction.Delete )
				{
					if( !previewOnly )
					{
						processedItem = folders[ i ];
						processedItem.Delete(
							fileSystemEvents,
							fileSystemEventsUserData );
					}

					session.SynchronizationResult |=
						SynchronizationResult.ItemsSynchronized
						| SynchronizationResult.SomeItemsDeleted;
					suggestRetry = true;
				}
				else if( masterAction == SynchronizationAction.CreateOrOverwriteWithMaster )
				{
					if( !previewOnly )
					{
						processedItem = folders[ i ];
						processedItem.Create(
							fileSystemEvents,
							fileSystemEventsUserData );
					}

					session.SynchronizationResult |=
						SynchronizationResult.ItemsSynchronized;
					suggestRetry = true;
				}
				else if( (int)masterAction < 0 )
				{
					// i.e. SynchronizationAction.Suspend...
					session.SynchronizationResult |=
						SynchronizationResult.SomeActionsSuspended;
				}
			}


			// No creation or deletion happened for any folder.
			if( suggestRetry == false )
			{
				session.SynchronizationResult |=
					SynchronizationResult.NoActionTaken;
			}
		}




		/// <summary>
		/// Folds one item's type name and full name into a running checksum, so the session name
		/// depends on exactly which items take part and in what order they are fed.
		/// </summary>
		private static void CalculateChecksumFromItem(
			SynchronizationEventsSession session,
			ref uint checksum,
			FileSystemItem item )
		{
			string checksumString;
			// The type is included so that a file and a folder with the same name differ
			checksumString = string.Format(
				"{0}~{1}",
				item.GetType().FullName,
				item.FullName );

			byte[] bytes;
			// Uses the static UTF-16 encoding, so each character adds two bytes to the checksum.
			bytes = Encoding.GetBytes( checksumString );
			// Continues the Adler-32 checksum from its current value, which lets several items be
			// combined one after another.
			checksum =
				Checksums.CalculateAdler32Checksum(
				checksum,
				bytes,
				0,
				bytes.Length );
		}




		/// <summary>
		/// Finds the metadata file for this session. A folder location holds one XML file per
		/// session, named from the session name with a leading underscore; a file location is used
		/// as it is, except in folder synchronizations, where it is rejected.
		/// </summary>
		private static AbstractFile MetaDataObtainFileFromFileSystemItem(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			FileSystemItem metaDataItem )
		{
			AbstractFolder metaDataFolder;
			if( ( metaDataFolder = metaDataItem as AbstractFolder ) != null )
			{
				string specificName;
				// Example: a session named N uses the file "_N.xml" inside the metadata folder.
				specificName = string.Format( "_{0}.xml", session.Name );

				return metaDataFolder.GetFile(
					session.FileSystemEvents,
					session.FileSystemEventsUserData,
					specificName );
			}
			else
			{
				AbstractFile metaDataFile;
				if( ( metaDataFile = metaDataItem as AbstractFile ) != null )
				{
					if( session.IsAFolderSynchronization )
					{
						throw new ArgumentException(
							"When performing folder synchronizations, the only supported locations for meta data are folders.",
							"metaDataItem" );
					}
				}
				else
				{
					throw new ArgumentException(
						"metaDataItem is neither an AbstractFile nor an AbstractFolder",
						"metaDataItem" );
				}
				// The given file is returned whether or not it exists; callers check Exists.
				return metaDataFile;
			}
		}






		/// <summary>
		/// Reads the last synchronization date for this session into
		/// session.LastSynchronizationDate, raising loading and loaded events that can supply their
		/// own XML reader or cancel. Returns false when a handler canceled.
		/// </summary>
		private static bool LoadMetaData(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			FileSystemItem metaDataItem )
		{
			// Before calling any events, be certain to normalize the session data
			// so you don't have bugs related to data passing between separate calls
			session.LastSynchronizationDate = DateTime.MaxValue;
			// With the date reset to DateTime.MaxValue just before, a missing or unreadable file
			// leaves that value, so stage 2 never finds a file modified after the last
			// synchronization.
			session.LastSynchronizationChecksums = null;


			// To load metadata, we must:
			//		1. check for any custom reader/writer
			//		2. check metadata item type and act accordingly
			//		3. load whatever file was found

			// Step 1: Let's initialize the MetaDataLoadArgs
			SynchronizationMetaDataLoadEventArgs args;
			// The session reuses one arguments object, so every field is reset before the event.
			args = session.MetaDataLoadArgs;
			args.MetaDataItem = metaDataItem;
			args.MetaDataFile = null;
			args.MetaDataXmlReader = null;
			args.MetaDataXmlWriter = null;
			args.ComponentAccessesMetaDataFileData = true;
			args.Cancel = false;

			// Make the event call
			session.OnLoadingMetaData();


			// If we're to abort now, let's do it.
			if( args.Cancel )
			{
				return false;
			}


			// Prepare the synchronization date members
			AbstractFile metaDataFile;
			Stream stream;
			XmlReader reader;
			reader = args.MetaDataXmlReader;
			XmlTextReader textReader;
			textReader = null;

			// The file is opened only when no handler supplied a reader.
			if( reader == null && metaDataItem != null )
			{
				metaDataFile =
					MetaDataObtainFileFromFileSystemItem(
					session,
					options,
					metaDataItem );
				args.MetaDataFile = metaDataFile;

				// At this stage we are playing safe...
				if( metaDataFile != null
					&& metaDataFile.Exists == true )
				{
					// Opened for reading while allowing others to read and write it.
					stream = metaDataFile.OpenRead(
						session.FileSystemEvents,
						session.FileSystemEventsUserData,
						FileShare.Read
						| FileShare.Write
						| FileShare.Inheritable );

					// Load it!
					reader = textReader = new XmlTextReader( stream );

					args.MetaDataXmlReader = reader;
				}
			}

			// A handler can clear ComponentAccessesMetaDataFileData to do the reading itself.
			if( args.ComponentAccessesMetaDataFileData && reader != null )
			{
				try
				{
					// Expects a root element named after the session containing
					// SynchronizationDateUtc with a Windows file time. Example:
					// <N><SynchronizationDateUtc>number</SynchronizationDateUtc></N>.
					reader.ReadStartElement(
						session.Name );


					do
					{
						if( reader.IsStartElement() )
						{
							if( reader.Name.Equals( "SynchronizationDateUtc" ) )
							{
								string synchronizationString;
								synchronizationString = reader.ReadString();

								long synchronizationFileTime;
								// A value that is not a valid integer throws FormatException,
								// which the XmlException handler below does not catch.
								synchronizationFileTime =
									Convert.ToInt64( synchronizationString );

								session.LastSynchronizationDate =
									DateTime.FromFileTimeUtc(
									synchronizationFileTime );

								// Stored as local time so it compares with the local
								// LastWriteDateTime values used in stage 2.
								session.LastSynchronizationDate =
									session.LastSynchronizationDate.ToLocalTime();
							}
						}

						// Moves past the element just examined, including its content, to the next
						// sibling.
						reader.Skip();
					}
					// Stops at end of input or at the session root's closing tag.
					while( !reader.EOF
						&& ( reader.NodeType != XmlNodeType.EndElement
						|| !reader.Name.Equals( session.Name ) ) );

				}
				catch( XmlException )
				{
					// Gracefully ignore this exception
				}
			}


			// Raised while the reader is still open, so a handler can still use it.
			session.OnMetaDataLoaded();


			//close text reader if we opened one
			if( textReader != null )
			{
				// Only a reader opened here is closed; a handler's reader stays open.
				textReader.Close();
			}

			// The flag means a date was actually read, not merely that a file existed.
			if( session.LastSynchronizationDate != DateTime.MaxValue )
			{
				session.SynchronizationResult |=
					SynchronizationResult.MetadataLoaded;
			}


			return !args.Cancel;
		}






		/// <summary>
		/// Writes the session's LastSynchronizationDate into the metadata file in the same format
		/// LoadMetaData reads, unless a saving handler supplies its own writer or takes over
		/// writing.
		/// </summary>
		private static void SaveMetaData( SynchronizationEventsSession session,
			SynchronizationOptions options,
			FileSystemItem metaDataItem,
			bool folderOperation )
		{
			AbstractFile metaDataFile;
			Stream stream;
			XmlWriter writer;

			// Prepare the arguments
			SynchronizationMetaDataEventArgs args;
			args = session.MetaDataSaveArgs;
			args.MetaDataItem = metaDataItem;
			args.MetaDataXmlReader = null;
			args.MetaDataXmlWriter = null;


			// Make the event call
			session.OnSavingMetaData();


			// A handler-supplied writer bypasses opening the metadata file.
			writer = args.MetaDataXmlWriter;
			XmlTextWriter textWriter;
			textWriter = null;
			if( writer == null && metaDataItem != null )
			{
				metaDataFile =
					MetaDataObtainFileFromFileSystemItem(
					session,
					options,
					metaDataItem );
				args.MetaDataFile = metaDataFile;

				// An existing file is opened for writing, otherwise it is created.
				if( metaDataFile.Exists == true )
				{
					stream =
						metaDataFile.OpenWrite(
						session.FileSystemEvents,
						session.FileSystemEventsUserData,
						true,
						FileShare.Read
						| FileShare.Write
						| FileShare.Inheritable );
				}
				else
				{
					stream =
						metaDataFile.CreateWrite(
						session.FileSystemEvents,
						session.FileSystemEventsUserData,
						FileShare.Read
						| FileShare.Write
						| FileShare.Inheritable );
				}

				// UTF-16 output, indented by four spaces, with an XML declaration written first.
				writer = textWriter = new XmlTextWriter( stream, Encoding.Unicode );
				args.MetaDataXmlWriter = writer;

				textWriter.Formatting = Formatting.Indented;
				textWriter.Indentation = 4;

				textWriter.WriteStartDocument();
			}

			// Write it!
			if( args.ComponentAccessesMetaDataFileData && writer != null )
			{
				// Writes one session element holding the date as a UTC file time string, the
				// inverse of the conversion in LoadMetaData.
				writer.WriteStartElement( session.Name );

				string fileTime =
					session.LastSynchronizationDate.ToFileTimeUtc().ToString();
				writer.WriteElementString( "SynchronizationDateUtc", fileTime );

				writer.WriteEndElement();

				writer.Flush();
			}


			session.OnMetaDataSaved();


			// Only the writer opened here is closed; one supplied by a handler is left open.
			if( textWriter != null )
			{
				textWriter.Close();
			}
		}






		/// <summary>
		/// First stage: refreshes and filters the items, drops anything that is not a file or
		/// folder, feeds the file names into a checksum, and finds the latest relevant file. If
		/// files and folders are mixed, each folder is replaced by the file of the master's name
		/// inside it. Returns the master index adjusted for every removal; allFolder is true only
		/// when only folders remain.
		/// </summary>
		private static int Stage1MasterItem(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			FileSystemItem metaDataItem,
			ArrayList items,
			ArrayList irrelevantItemIndexes,
			int masterItemIndex,
			out bool allFolder,
			out bool proceed,
			Filter[] filters )
		{
			proceed = true;

			int count;

			FileSystemItem item;
			AbstractFile file, latestFile;
			AbstractFolder folder;
			DateTime latestWriteDateTime;

			int latestFileIndex;
			latestFileIndex = -1;
			bool hasFolder;
			hasFolder = false;
			allFolder = true;
			latestWriteDateTime = DateTime.MinValue;
			UInt32 tmpChecksum;
			tmpChecksum = 0;


			latestFile = null;



			int i;
			bool keepGoing, refresh, calculateChecksum, masterItemUnresolved;
			bool masterItemFolder;

			masterItemFolder = false;

			calculateChecksum = true;
			// When PerformRefresh is set, each item's state is refreshed before filtering.
			refresh = options.PerformRefresh;
			masterItemUnresolved = ( masterItemIndex < 0 );


			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;


			count = items.Count;
			// Walks backward so each removal shifts only entries already visited.
			for( i = count - 1 ; i >= 0 ; i-- )
			{

				item = items[ i ] as FileSystemItem;
				// Test the item, with its refreshed state
				keepGoing =
					PerformFirstPassOnItem(
					session,
					fileSystemEvents,
					fileSystemEventsUserData,
					item,
					refresh,
					ref tmpChecksum,
					filters );

				if( keepGoing )
				{
					// A folder counts as kept; it is remembered whether one exists and whether it
					// is the master.
					if( !( item is AbstractFile ) )
					{
						if( item is AbstractFolder )
						{
							if( masterItemIndex == i )
							{
								masterItemFolder = true;
							}
							hasFolder = true;
						}
						else
						{
							// Neither a file nor a folder
							keepGoing = false;
						}
					}
				}
				else
				{
					session.SynchronizationResult |=
						SynchronizationResult.SomeItemsFiltered;
				}

				if( !keepGoing )
				{
					RemoveItemFromWorkList(
						i,
						items,
						irrelevantItemIndexes );

					// Example: master 3 and item 1 removed gives master 2; removing the master
					// itself makes the master automatic again.
					if( i == masterItemIndex )
					{
						masterItemIndex = -1;
						masterItemUnresolved = true;
					}
					else if( i < masterItemIndex )
					{
						masterItemIndex--;
					}
				}
			}



			// Second pass, again from the end: any file clears allFolder and takes part in the
			// checksum and the latest-file search.
			for( i = items.Count - 1; i >= 0; i-- )
			{
				if( ( file = items[ i ] as AbstractFile ) != null )
				{
					latestFile = file;

					allFolder = false;

					if( calculateChecksum )
					{
						CalculateChecksumFromItem(
							session,
							ref tmpChecksum,
							file );
					}


					UpdateLatestFileIndex(
						session,
						file,
						i,
						irrelevantItemIndexes,
						ref latestFileIndex,
						ref latestWriteDateTime );
				}
			}


			// update master item
			if( masterItemUnresolved )
			{
				// An automatic master becomes the latest relevant file, or -1 if there is none.
				masterItemIndex = latestFileIndex;
			}


			// An empty list is not treated as a folder synchronization.
			if( items.Count <= 0 )
			{
				allFolder = false;
			}

			if( !allFolder )
			{
				// When files and folders are mixed, each folder is replaced
				// by the file of the same name as the master file (or the
				// latest file) that it contains.
				if( hasFolder )
				{
					// PREPARE: First, find the masteritem on our list...
					GetSynchronizationFileFromFolderEventArgs args;
					args = session.GetFileFromFolderArgs;

					AbstractFile subItem = null;

					// The name to look for inside each folder comes from the master file, or from
					// the latest file when the master is a folder or unset.
					if( masterItemIndex >= 0 && !masterItemFolder )
					{
						subItem = (AbstractFile)items[ masterItemIndex ];
					}
					else
					{
						subItem = latestFile;
					}

					// The whole current item list is shown to the handler before any folder is
					// replaced.
					session.SetGetFileFromFolderArgs(
						(FileSystemItem[])
						items.ToArray( typeof( FileSystemItem ) ),
						false,
						masterItemIndex,
						null,
						null );


					string fileName = null;

					if( subItem != null )
					{
						fileName = subItem.Name;
					}


					AbstractFile receivedFile;



					// Each folder is asked for the file of that name, and a handler may substitute
					// another file.
					for( i = items.Count - 1; i >= 0; i-- )
					{
						// Get the specified file, only for subitems that are folders.
						if( ( folder = items[ i ] as AbstractFolder ) != null )
						{
							// the specific file
							if( fileName != null )
							{
								file =
									folder.GetFile(
									fileSystemEvents,
									fileSystemEventsUserData,
									fileName );
							}
							else
							{
								file = null;
							}

							session.SetGetFileFromFolderArgs(
								folder,
								file );

							session.OnGettingSynchronizationFileFromFolder();

							// Has the user set us a new file?
							if( ( receivedFile = args.SynchronizationFile ) != null )
							{
								// The folder is replaced by the returned file, which then also
								// takes part in the checksum and the latest-file search.
								items[ i ] = receivedFile;

								if( calculateChecksum )
								{
									CalculateChecksumFromItem(
										session,
										ref tmpChecksum,
										receivedFile );
								}

								UpdateLatestFileIndex(
									session,
									receivedFile,
									i,
									irrelevantItemIndexes,
									ref latestFileIndex,
									ref latestWriteDateTime );
							}
							else
							{
								// With no file returned the folder is dropped, and if it was the
								// master the master becomes automatic.
								if( i == masterItemIndex )
								{
									masterItemIndex = -1;
									masterItemUnresolved = true;
								}

								RemoveItemFromWorkList(
									i,
									items,
									irrelevantItemIndexes );
							}
						}
					}
				}


				// If we don't have a master item yet, take the latest file
				if( masterItemUnresolved || masterItemIndex < 0 )
				{
					// The master is chosen again after replacements, since a returned file may be
					// newer.
					masterItemIndex = latestFileIndex;
				}
			}



			// Name the session after the checksum
			if( calculateChecksum )
			{
				// A zero checksum, as with only folders, leaves the name empty, which disables
				// metadata in DoSynchronize. Otherwise the name is a fixed prefix followed by the
				// checksum as eight hexadecimal digits, so the same file set always gets the same
				// name.
				if( tmpChecksum != 0 )
				{
					session.Name = string.Format(
						"XceedSync_{0:X8}",
						tmpChecksum );
				}
				else
				{
					session.Name = string.Empty;
				}
			}


			return masterItemIndex;
		}






		/// <summary>
		/// Removes one item and keeps the sorted irrelevant index list in step. Example: indexes
		/// {1,3,5} with index 3 removed: 5 becomes 4, 3 is dropped, and 1 stops the walk, giving
		/// {1,4}.
		/// </summary>
		private static void RemoveItemFromWorkList(
			int index,
			IList items,
			IList irrelevantItemIndexes )
		{
			// Update FileIrrelevant index list to account for the deleted item...
			// this means either take away one if they are greater than
			// 'index' or remove them if they are equal
			int i, j;
			for( i = irrelevantItemIndexes.Count - 1; i >= 0; i-- )
			{
				j = (int)irrelevantItemIndexes[ i ];
				if( j > index )
				{
					irrelevantItemIndexes[ i ] = j - 1;
				}
				else if( j == index )
				{
					irrelevantItemIndexes.RemoveAt( i );
				}
				else
				{
					// The list is in ascending order...
					break;
				}
			}
			items.RemoveAt( index );
		}






		/// <summary>
		/// Second stage: compares each file with the master by content and dates, records conflict
		/// reasons, and either declares all files equal or offers the conflicts to a handler, which
		/// may choose a new master. Returns the master index, which is -1 when no master remains.
		/// </summary>
		private static int Stage2ConflictResolution(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			AbstractFile[] files,
			int masterItemIndex,
			bool manualMasterItemIndex,
			SynchronizationConflictReason[] reasons,
			SynchronizationAction[] actions,
			bool[] dataEqualToMaster,
			out bool proceed )
		{
			int workCount;
			int i;
			workCount = files.Length;


			bool conflictEncounter, equalDate, equalData;
			conflictEncounter = false;


			int conflictCount, conflictedFileCount, modifiedCount;
			conflictCount = 0;
			conflictedFileCount = 0;
			modifiedCount = 0;


			AbstractFile file, masterFile;
			DateTime fileLastWriteDateTime, masterFileLastWriteDateTime;
			DateTime lastSynchronizationDate;

			// When no metadata date was loaded this is DateTime.MaxValue, so no file counts as
			// modified since the last synchronization.
			lastSynchronizationDate = session.LastSynchronizationDate;
			bool indexNotDivergent;

			indexNotDivergent = true;
			proceed = true;

			bool fileExists;
			// With no master, no file can be more recent than the master, since fileExists stays
			// false.
			if( masterItemIndex >= 0 )
			{
				masterFile = files[ masterItemIndex ];
				masterFileLastWriteDateTime = masterFile.LastWriteDateTime;
				fileExists = masterFile.Exists;
			}
			else
			{
				masterFile = null;
				masterFileLastWriteDateTime = DateTime.MinValue;
				fileExists = false;
			}



			// Calculate and set file data equality
			CompareFileData(
				session,
				options,
				masterItemIndex,
				files,
				dataEqualToMaster );



			// Every action starts as Process; stage 3 replaces it with the concrete action.
			for( i = workCount - 1; i >= 0; i-- )
			{
				file = files[ i ];


				reasons[ i ] = SynchronizationConflictReason.NoConflict;
				actions[ i ] = SynchronizationAction.Process;

				conflictCount = 0;



				fileLastWriteDateTime = file.LastWriteDateTime;

				equalData = dataEqualToMaster[ i ];

				// Counted for every file, the master included.
				if( fileLastWriteDateTime > lastSynchronizationDate )
				{
					reasons[ i ] |= SynchronizationConflictReason.ModifiedAfterLastSynchronization;
					conflictCount++;
					modifiedCount++;
				}


				// We should only (and always) check for dates if the file is
				// different from the master file
				if( i != masterItemIndex )
				{
					// Only do a "more recent" check when the master item exists
					if( ( fileLastWriteDateTime > masterFileLastWriteDateTime )
						&& fileExists )
					{
						reasons[ i ] |= SynchronizationConflictReason.MoreRecentThanMaster;
						conflictCount++;
					}

					// The master always counts as the same date as itself.
					equalDate = ( fileLastWriteDateTime == masterFileLastWriteDateTime );


					// If files are different but they are exactly
					// the same date - flag it
					if( equalDate && !equalData )
					{
						reasons[ i ] |= SynchronizationConflictReason.SameDateAsMasterDifferentData;
						conflictCount++;
					}
				}
				else
				{
					equalDate = true;
				}


				// Stays true only if every file has the master's data and last write time.
				indexNotDivergent &= equalData && equalDate;


				// Count the files in conflict
				if( conflictCount > 0 )
				{
					conflictedFileCount++;
				}
			}


			// The master alone having changed since the last run is the normal case and not a
			// conflict. Example: master changed and no other file changed, so its reason is
			// cleared, and if none is left it stops counting as conflicted.
			if( ( masterItemIndex >= 0 )
				&& ( reasons[ masterItemIndex ] & SynchronizationConflictReason.ModifiedAfterLastSynchronization ) != 0
				&& ( modifiedCount <= 1 ) )
			{
				reasons[ masterItemIndex ] &= ~SynchronizationConflictReason.ModifiedAfterLastSynchronization;
				if( reasons[ masterItemIndex ] == 0 )
				{
					conflictedFileCount--;
				}
			}


			if( conflictEncounter )
			{
				proceed = false;
				return masterItemIndex;
			}
			else if( indexNotDivergent )
			{
				// All files equal: no master is kept unless there is a single file, and stage 3
				// then assigns no action.
				if( workCount != 1 )
				{
					masterItemIndex = -1;
				}
				else
				{
					masterItemIndex = 0;
				}

				session.SynchronizationResult |=
					SynchronizationResult.ItemsSynchronized
					| SynchronizationResult.AllFilesEqual;
			}
			else
			{
				// Call the conflict events...
				SynchronizationConflictEventArgs args;
				args = session.ConflictArgs;


				conflictEncounter = false;

				// Offer a conflict resolution method
				if( conflictedFileCount > 0 )
				{
					int newMaster;

					// With automatic resolution the current master is kept; otherwise there is no
					// master unless a handler chooses one.
					if( options.AutoConflictResolution )
					{
						newMaster = masterItemIndex;
					}
					else
					{
						newMaster = -1;
					}


					// The handler receives the files, reasons and actions and returns the master
					// to use; setting Cancel stops the run.
					if( session.SynchronizationEvents.WantsConflict )
					{
						// Offer our copy of the items
						session.SetConflictArgs(
							files,
							true,
							reasons,
							false,
							actions,
							false,
							masterItemIndex,
							newMaster,
							conflictEncounter );

						newMaster = session.OnConflict();

						conflictEncounter = args.Cancel;
					}


					// Without a handler and without automatic resolution the master becomes -1, so
					// stage 3 assigns no action and stage 4 reports that no master was chosen.
					masterItemIndex = newMaster;
				}


				// Check for closure of the synchronization process...
				if( conflictEncounter )
				{
					proceed = false;
				}
			}

			return masterItemIndex;
		}






		/// <summary>
		/// Fills dataEqualToMaster with whether each file has the master's content. Null,
		/// identical, missing and different-size cases are settled first; the rest can be compared
		/// byte by byte against the master, with a handler able to narrow the set or take over the
		/// comparison.
		/// </summary>
		private static void CompareFileData(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			int masterFileIndex,
			AbstractFile[] files,
			bool[] dataEqualToMaster )
		{
			SynchronizationCompareFileDataEventArgs args;

			int count;
			count = files.Length;
			// A single file is equal to itself; an empty array needs nothing.
			if( count <= 1 )
			{
				if( count == 1 )
				{
					dataEqualToMaster[ 0 ] = true;
				}

				return;
			}


			// The object[] holds the files that still need closer
			// data comparisons.
			AbstractFile subItem, masterItem;
			object[] subItems;
			subItems = new object[ count ];
			// Files still needing a byte comparison stay in this copy; settled ones become null
			// and count drops for each.
			Array.Copy( files, subItems, count );

			if( masterFileIndex >= 0 )
			{
				masterItem = files[ masterFileIndex ];
			}
			else
			{
				masterItem = null;
			}


			for( int i = subItems.Length - 1; i >= 0; i-- )
			{
				dataEqualToMaster[ i ] = false;



				// Example: both missing gives equal; only one missing gives not equal; same item
				// as the master gives equal without reading.
				subItem = (AbstractFile)subItems[ i ];
				// Compare the indexed AbstractFile object against the master object...
				if( masterItem == null || subItem == null )
				{
					// Both may be null...
					dataEqualToMaster[ i ] =
						( ( masterItem == null ) == ( subItem == null ) );
					subItems[ i ] = null;
					count--;
				}
				else if( subItem.IsSameAs( masterItem ) )
				{
					dataEqualToMaster[ i ] = true;
					subItems[ i ] = null;
					count--;
				}
				else
				{
					// Does any of them not exist?
					bool s1Exists, s2Exists;
					s1Exists = masterItem.Exists;
					s2Exists = subItem.Exists;

					if( !( s1Exists & s2Exists ) )
					{
						dataEqualToMaster[ i ] =
							( !s1Exists ) == ( !s2Exists );
						subItems[ i ] = null;
						count--;
					}
					else
					{
						// Example: master 10 bytes and other file 12 bytes is not equal without
						// reading; equal sizes keep the file for comparison.
						if( masterItem.Size != subItem.Size )
						{
							dataEqualToMaster[ i ] = false;
							subItems[ i ] = null;
							count--;
						}
					}
				}
			}



			args = session.CompareFileDataArgs;

			// Let's initialize our args:
			args.ComponentComparesFiles = options.CompareFileData && count > 0;

			// The handler can decide equality itself or clear entries in FilesToCompare so the
			// component compares fewer files.
			if( session.SynchronizationEvents.WantsCompareFileData )
			{
				session.SetCompareFileDataArgs(
					args.ComponentComparesFiles,
					dataEqualToMaster,
					false,
					files,
					true,
					subItems,
					true,
					masterFileIndex );

				session.OnCompareFileData();


				// Clean the lists up
				if( args.ComponentComparesFiles )
				{
					count = subItems.Length;

					for( int i = subItems.Length - 1; i >= 0; i-- )
					{
						// Only entries the handler left in FilesToCompare are still compared; if
						// none remain, no stream is opened.
						if( args.FilesToCompare[ i ] == null )
						{
							subItems[ i ] = null;
							count--;
						}
					}

					if( count <= 0 )
					{
						args.ComponentComparesFiles = false;
					}
				}
			}


			if( args.ComponentComparesFiles )
			{
				FileShare fileShare;
				Stream stream1 = null;
				Stream stream2 = null;

				// The master's size is added to the bytes to process.
				session.AddFilesBytesToProcess( masterItem.Size );
				int value1, value2;
				int lastProgression = 0;
				fileShare = FileShare.Read;
				try
				{
					stream1 = masterItem.OpenRead( fileShare );
					// Each remaining slot is assumed equal and its file object is swapped for an
					// open stream in the same array.
					for( int i = subItems.Length - 1; i >= 0; i-- )
					{
						subItem = (AbstractFile)subItems[ i ];
						if( subItem != null )
						{
							dataEqualToMaster[ i ] = true;
							subItems[ i ] = null;
							subItems[ i ] = subItem.OpenRead( fileShare );
						}
					}

					// Reads one master byte per pass and compares it with the same byte of every
					// open stream; a mismatch closes that stream and marks it unequal. Stops at
					// the master's end or when no stream is left.
					do
					{
						value1 = stream1.ReadByte();

						for( int i = subItems.Length - 1; i >= 0; i-- )
						{
							stream2 = (Stream)subItems[ i ];
							if( stream2 != null )
							{
								value2 = stream2.ReadByte();

								if( value1 != value2 )
								{
									dataEqualToMaster[ i ] = false;
									subItems[ i ] = null;
									count--;

									stream2.Close();
								}
							}
						}

						// Call the progression event every 32768 bytes read
						if( lastProgression >= 32768 )
						{
							// The count of bytes read so far is reported, then the counter
							// restarts.
							session.OnProgression( lastProgression, 0 );
							lastProgression = 0;
						}

						lastProgression++;
					}
					while( value1 != -1 && count > 0 );
				}
				catch( Exception )
				{
					// Default behaviour: if anything goes wrong, the files
					// still being compared are not equal.
					for( int i = subItems.Length - 1; i >= 0; i-- )
					{
						if( subItems[ i ] != null )
						{
							dataEqualToMaster[ i ] = false;
						}
					}
				}
				finally
				{
					// Closes the master stream and every stream still left open, even after an
					// exception.
					if( stream1 != null )
					{
						stream1.Close();
						stream1 = null;
					}

					for( int i = subItems.Length - 1; i >= 0; i-- )
					{
						stream2 = subItems[ i ] as Stream;
						if( stream2 != null )
						{
							stream2.Close();
							stream2 = null;
						}
					}
				}

				session.OnCompleted();
			}
		}






		/// <summary>
		/// Updates the latest file seen so far, ignoring irrelevant indexes. A later candidate wins
		/// only with a strictly later write time, so on a tie the file seen first keeps the place;
		/// stage 1 walks from the end, so the higher index wins a tie.
		/// </summary>
		private static void UpdateLatestFileIndex(
			SynchronizationEventsSession session,
			AbstractFile file,
			int currentIndex,
			ArrayList irrelevantItemIndexes,
			ref int latestFileIndex,
			ref DateTime latestWriteDateTime )
		{
			// Irrelevant files are never chosen as the latest file and so never become the
			// automatic master.
			if( irrelevantItemIndexes.Contains( currentIndex ) )
			{
				return;
			}

			DateTime tmpDateTime;
			tmpDateTime = file.LastWriteDateTime;
			if( ( latestFileIndex >= 0 )
				&& ( latestFileIndex != currentIndex ) )
			{
				if( tmpDateTime > latestWriteDateTime )
				{
					latestFileIndex = currentIndex;
					latestWriteDateTime = tmpDateTime;
				}
			}
			else if( latestFileIndex != currentIndex )
			{
				// No latest file yet: this is the first file being analyzed
				latestFileIndex = currentIndex;
				latestWriteDateTime = tmpDateTime;
			}
		}






		/// <summary>
		/// Third stage: turns each Process action into a concrete action. An existing master gives
		/// attribute-only copies for equal data, overwrites or creations otherwise; a missing
		/// master gives deletions of existing files. The analysis handler may then change the
		/// actions or the master. Returns what the handler returned, false without one.
		/// </summary>
		private static bool Stage3Analysis(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			AbstractFile[] files,
			int masterFileIndex,
			DateTime lastSynchronizationDate,
			SynchronizationAction[] actions,
			SynchronizationConflictReason[] reasons,
			bool[] dataEqualToMaster,
			out bool proceed,
			out bool retry )
		{
			retry = false;

			int mfi;
			AbstractFile file, masterFile;

			// With no master every action becomes None.
			if( ( proceed = masterFileIndex >= 0 ) == true )
			{
				masterFile = files[ masterFileIndex ];

				if( masterFile.Exists )
				{
					for( mfi = 0; mfi < files.Length; mfi++ )
					{
						// Entries whose numeric value is zero keep their action.
						if( (int)actions[ mfi ] != 0 )
						{
							// The master file needs no action
							if( mfi == masterFileIndex )
							{
								actions[ mfi ] = SynchronizationAction.None;
							}
							else
							{
								file = files[ mfi ];
								// Equal data needs only the master's properties copied. A
								// different or missing file is overwritten or created, unless it
								// is missing and creations are not allowed, which suspends the
								// action.
								if( dataEqualToMaster[ mfi ] )
								{
									actions[ mfi ] = SynchronizationAction.OverwriteAttributesOnly;
								}
								else if( options.AllowCreations
									|| file.Exists )
								{
									actions[ mfi ] = SynchronizationAction.CreateOrOverwriteWithMaster;
								}
								else
								{
									actions[ mfi ] = SynchronizationAction.SuspendedCreateOrOverwrite;
								}
							}
						}
					}
				}
				else
				{
					for( mfi = 0; mfi < files.Length; mfi++ )
					{
						if( (int)actions[ mfi ] != 0 )
						{
							if( mfi == masterFileIndex )
							{
								actions[ mfi ] = SynchronizationAction.None;
							}
							else
							{
								file = files[ mfi ];
								// A file that is already missing needs no action when the master
								// is missing too.
								if( file.Exists )
								{
									if( options.AllowDeletions )
									{
										actions[ mfi ] = SynchronizationAction.Delete;
									}
									else
									{
										actions[ mfi ] = SynchronizationAction.SuspendedDelete;
									}
								}
								else
								{
									actions[ mfi ] = SynchronizationAction.None;
								}
							}
						}
					}
				}
			}
			else
			{
				masterFile = null;

				for( mfi = actions.Length - 1; mfi >= 0; mfi-- )
				{
					actions[ mfi ] = SynchronizationAction.None;
				}
			}

			// if there are any differences among
			// at least two files...
			proceed = proceed && files.Length > 1 && !options.PreviewOnly;

			bool abort;
			abort = false;



			// Offer the user a chance to do something about the analysis...
			if( session.SynchronizationEvents.WantsAnalysis )
			{
				// The handler receives the files, the master index, the actions and the reasons.
				SynchronizationAnalysisEventArgs args;
				args = session.AnalysisArgs;

				abort = false;

				session.SetAnalysisArgs(
					files,
					true,
					masterFileIndex,
					actions,
					false,
					reasons,
					false,
					abort );

				abort = session.OnAnalysis();
				// A different master index in the arguments after the event reports that the
				// handler changed the master, which the caller treats as a request to resolve
				// again.
				retry = ( masterFileIndex != args.MasterFileIndex );
			}


			// A true value from the handler tells DoSynchronize to stop before any file is
			// touched.
			return abort;
		}






		/// <summary>
		/// Fourth stage: carries out the actions, or only reports them in preview mode. Attribute
		/// copies and deletions run one file at a time, all overwrites are gathered and copied from
		/// the master in one call, and the master's last write time, or the current time, becomes
		/// the new synchronization date.
		/// </summary>
		private static void Stage4FileOperations(
			SynchronizationEventsSession session,
			SynchronizationOptions options,
			AbstractFile[] files,
			int masterFileIndex,
			DateTime lastSynchronizationDate,
			SynchronizationAction[] actions,
			SynchronizationConflictReason[] reasons )
		{
			// The mirroring is done in three steps:
			// First, we delete/alter the destination files if necessary
			// Second, we copy the files that need updating...
			// Third, we keep the last write date of the master item


			int i;


			// Any file with a conflict reason marks the run as having conflicts, even if it was
			// resolved.
			for( i = reasons.Length - 1; i >= 0; i-- )
			{
				SynchronizationConflictReason reason;
				reason = reasons[ i ];
				if( reason != SynchronizationConflictReason.NoConflict )
				{
					session.SynchronizationResult |=
						SynchronizationResult.ConflictsDetected;
				}
			}


			AbstractFile file, masterFile;
			if( masterFileIndex >= 0 )
			{
				masterFile = files[ masterFileIndex ];
			}
			else
			{
				masterFile = null;
				// Without a master no copy or attribute action can run; deletions and suspended
				// actions still do.
				session.SynchronizationResult |=
					SynchronizationResult.NoMasterItemChosen;
			}


			MirroredFiles mirroredFiles;
			mirroredFiles = null;


			FileSystemEvents fileSystemEvents;
			fileSystemEvents = session.FileSystemEvents;
			object fileSystemEventsUserData;
			fileSystemEventsUserData = session.FileSystemEventsUserData;

			int count;

			session.FilesItems.Processed = 0;
			session.FilesItems.Total = 0;
			session.FilesBytes.Processed = 0;
			session.FilesBytes.Total = 0;
			count = files.Length;

			bool nothingMirrored;
			nothingMirrored = false;
			bool previewOnly;

			if( ( previewOnly = session.Options.PreviewOnly ) == true )
			{
				session.SynchronizationResult |=
					SynchronizationResult.Preview;
			}


			for( i = 0; i < count; i++ )
			{
				file = files[ i ];

				// Inside a folder synchronization, each file is recorded under its own position's
				// folder so that folder's own walk skips it later.
				if( session.ProcessedContent != null )
				{
					session.ProcessedContent[ i ][ file.FullName ] = Processed;
				}

				switch( actions[ i ] )
				{
					// The target is only queued; the copy happens after the loop. A missing master
					// adds no bytes to process.
					case SynchronizationAction.CreateOrOverwriteWithMaster:
						if( masterFile != null )
						{
							if( masterFile.Exists )
							{
								session.AddFilesBytesToProcess( masterFile.Size );
							}

							if( mirroredFiles == null )
							{
								mirroredFiles = new MirroredFiles();
								mirroredFiles.Session = session;
								mirroredFiles.Checksum = 0;
							}
							mirroredFiles.Files.Add( file );
						}
						break;

					// Only the master's properties are copied onto the target.
					case SynchronizationAction.OverwriteAttributesOnly:

						// Overwrite the destination file attributes with our master attributes
						if( masterFile != null )
						{
							if( !previewOnly )
							{
								masterFile.ApplyPropertiesTo(
									fileSystemEvents,
									fileSystemEventsUserData,
									file );
							}


							session.SynchronizationResult |=
								SynchronizationResult.ItemsSynchronized;
							nothingMirrored = true;
						}
						break;

					case SynchronizationAction.Delete:
						if( !previewOnly )
						{
							file.Delete(
								fileSystemEvents,
								fileSystemEventsUserData );
						}

						session.SynchronizationResult |=
							SynchronizationResult.SomeItemsDeleted;
						nothingMirrored = true;
						break;

					// Suspended actions are only reported.
					case SynchronizationAction.SuspendedDelete:
					case SynchronizationAction.SuspendedCreateOrOverwrite:

						session.SynchronizationResult |=
							SynchronizationResult.SomeActionsSuspended;
						break;
				}
			}


			// Perform the copy on all outdated files at once

			if( mirroredFiles != null
				&& mirroredFiles.Files.Count > 0 )
			{
				// The master is copied once to every queued target together.
				if( !previewOnly )
				{
					masterFile.CopyTo(
						fileSystemEvents,
						fileSystemEventsUserData,
						(AbstractFile)mirroredFiles,
						true );
				}

				session.SynchronizationResult |=
					SynchronizationResult.ItemsSynchronized;
				nothingMirrored = true;
			}



			// Set when no copy, attribute copy or deletion was done or previewed.
			if( nothingMirrored == false )
			{
				session.SynchronizationResult |=
					SynchronizationResult.NoActionTaken;
			}


			// We keep the date of the master file, or the current
			// date if there is none
			if( masterFile != null && masterFile.Exists )
			{
				// The master's write time is kept so that on the next run only files written after
				// it count as modified.
				session.LastSynchronizationDate =
					masterFile.LastWriteDateTime;
			}
			else
			{
				session.LastSynchronizationDate = DateTime.Now;
			}
		}






		/// <summary>
		/// Returns true when the item is not null and passes every filter; with refresh on, its
		/// state is refreshed first. The checksum argument is not changed here.
		/// </summary>
		private static bool PerformFirstPassOnItem(
			SynchronizationEventsSession session,
			FileSystemEvents events,
			object userData,
			FileSystemItem item,
			bool performRefresh,
			ref UInt32 checksum,
			Filter[] filters )
		{
			bool rc = false;
			if( item != null )
			{
				if( performRefresh )
				{
					item.Refresh( events, userData );
				}
				if( filters == null
					|| Filter.IsItemMatchingAll( item, filters ) )
				{
					rc = true;
				}
			}
			return rc;
		}

		#region Class Helper Methods






		/// <summary>
		/// With deep false or a null source, the source reference itself is returned. Otherwise
		/// source elements are copied into dest when the lengths match, or a shallow clone of
		/// source is returned.
		/// </summary>
		internal static Array CopyArray(
			Array dest,
			Array source,
			bool deep )
		{
			if( deep && source != null )
			{
				if( dest != null )
				{
					int length;
					if( dest.Length == ( length = source.Length ) )
					{
						Array.Copy( source, dest, length );
						return dest;
					}
				}

				dest = (Array)source.Clone();
			}
			else
			{
				dest = source;
			}

			return dest;

		}

		/// <summary>
		/// Returns null for a null source. Reuses dest when the lengths match, otherwise creates a
		/// new array of the given element type and copies into it.
		/// </summary>
		internal static Array CopyArray(
			Array dest,
			Array source,
			Type type )
		{
			if( source == null ) return null;

			int length;
			length = source.Length;
			if( dest != null && dest.Length == length )
			{
				Array.Copy( source, dest, length );
			}
			else
			{
				dest = Array.CreateInstance( type, length );
				Array.Copy( source, dest, length );
			}

			return dest;
		}

		/// <summary>
		/// Returns null for a null source. Copies the list into dest when the lengths match,
		/// otherwise builds a new typed array from it.
		/// </summary>
		internal static Array CopyArray(
			Array dest,
			ArrayList source,
			Type type )
		{
			if( source == null ) return null;

			if( dest != null )
			{
				int count;
				if( dest.Length == ( count = source.Count ) )
				{
					source.CopyTo( dest );
					return dest;
				}
			}

			dest = source.ToArray( type );

			return dest;
		}






		/// <summary>
		/// True only when the list is not empty, holds at least one FileSystemItem and every
		/// FileSystemItem in it is a folder; entries of other types are ignored. Example: {folder,
		/// "x"} gives true, {"x"} gives false.
		/// </summary>
		public static bool IsAFolderSynchronization(
			IList items )
		{
			bool allFolder;
			// Get count now, so we don't keep calling the properties.
			int i, count;
			if( ( count = items.Count ) <= 0 )
			{
				return false;
			}


			allFolder = true;

			bool containsFsItem;
			containsFsItem = false;
			for( i = 0 ; i < count ; i++ )
			{
				FileSystemItem item;
				if( ( item = items[ i ] as FileSystemItem ) != null )
				{
					containsFsItem = true;

					if( !( item is AbstractFolder ) )
					{
						allFolder = false;
						break;
					}
				}
			}

			allFolder &= containsFsItem;

			return allFolder;
		}






		/// <summary>
		/// Returns the highest index whose entry is the target itself or IsSameAs the target, or
		/// -1. A null target compares equal to a null entry, but a non-null entry then calls
		/// IsSameAs on the null target and throws.
		/// </summary>
		private static int LastIndexOf(
			IList items,
			FileSystemItem target )
		{
			int returnValue;

			FileSystemItem[] itemArrayCast;
			FileSystemItem item;

			if( ( itemArrayCast = items as FileSystemItem[] ) != null )
			{
				for( returnValue = itemArrayCast.Length - 1;
					returnValue >= 0;
					returnValue-- )
				{
					item = itemArrayCast[ returnValue ];
					if( target == item || target.IsSameAs( item ) )
					{
						return returnValue;
					}
				}

				returnValue = -1;
			}
			else
			{
				for( returnValue = items.Count - 1;
					returnValue >= 0;
					returnValue-- )
				{
					item = (FileSystemItem)items[ returnValue ];
					if( target == item || target.IsSameAs( item ) )
					{
						return returnValue;
					}
				}

				returnValue = -1;
			}

			return returnValue;
		}



		#endregion






		/// <summary>
		/// Marker stored in the processed-content tables; only the presence of the key is used.
		/// </summary>
		private static object Processed = new object();
		/// <summary>
		/// Orders the irrelevant index list, which RemoveItemFromWorkList and the rest of stage 1
		/// expect in ascending order.
		/// </summary>
		private static AscendingIntComparer ascendingIntComparer
			= new AscendingIntComparer();


		/// <summary>
		/// UTF-16 encoding used to turn item names into bytes for the checksum.
		/// </summary>
		private static Encoding Encoding = new System.Text.UnicodeEncoding();
		private static AbstractFolder m_defaultMetadataFolder = null;
		/// <summary>
		/// Created on first use and then shared by every call in the process, so runs that use the
		/// default location read and write their metadata in the same folder.
		/// </summary>
		private static FileSystemItem DefaultMetadataItem
		{
			get
			{
				if( m_defaultMetadataFolder == null )
				{
					m_defaultMetadataFolder =
						new MemoryFolder(
							"_WelmeVio.Data.FileSystem.Synchronization",
							@"\MetaData" );
				}

				return m_defaultMetadataFolder;
			}
		}






		/// <summary>
		/// A private list type lets Synchronize tell lists it built itself, which it uses in place,
		/// from caller lists, which it copies.
		/// </summary>
		private class WorkArrayList : ArrayList
		{
			public WorkArrayList()
				: base()
			{
			}

			public WorkArrayList( ICollection collection )
				: base( collection )
			{
			}

			public WorkArrayList( int capacity )
				: base( capacity )
			{
			}
		}
	}
}
