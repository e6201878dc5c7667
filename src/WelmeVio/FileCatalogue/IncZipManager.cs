/*
 * Scans a directory for .bac catalogue files and indexes the tape and ZIP catalogues it can open,
 * both by creation time and by serial. CompileCatalogueRepository fills the tables, records
 * problem files in Errors by kind, and then builds a path-to-serial table from the most recent
 * catalogue. The properties read those tables afterwards. Reset empties every table except the
 * path table, and Dispose releases only that path table.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Data;
using WelmeVio.Logging;
using WelmeVio.Traverser;

using WelmeVio.Functional;
using System.Collections;
using System.Text;
using WelmeVio.Preferences;
using WelmeVio.Core;

namespace WelmeVio.FileCatalogue
{
	public class IncZipManager : IDisposable
	{
		/// <summary>
		/// When it holds a destination, every scanned catalogue is re-pointed to it.
		/// </summary>
		private Maybe<IBackupDestinationForFileCatalogues> updatedBackupDestination;

		/// <summary>
		/// Kept in time order, so the last entry is the most recent catalogue.
		/// </summary>
		private SortedList<DateTime, CatalogueID> sortedCatalogueList;
		private SortedList<UInt16, CatalogueID> sortedSerial;
		private IDictionary<UInt16, CatalogueMetadata> sortedCatalogueMetadata;
		/// <summary>
		/// Lists are created on first use for each error type as List&lt;Path&gt;, which the
		/// additions cast back to.
		/// </summary>
		private IDictionary<FileCatalogueErrorType, IEnumerable<Path>> errorDict;
		private IDictionary<UInt16, BackupLocationInfo> backupLocationInfoTable;
		private PathCatalogueSerialTable pathCatalogueDict;

		public IncZipManager()
		{
			this.updatedBackupDestination = Maybe<IBackupDestinationForFileCatalogues>.Nothing;
			Reset();
		}

		public IncZipManager( Maybe<IBackupDestinationForFileCatalogues> updatedBackupDestination )
		{
			this.updatedBackupDestination = updatedBackupDestination;
			Reset();
		}

		public IDictionary<FileCatalogueErrorType, IEnumerable<Path>> Errors
		{
			get
			{
				return errorDict;
			}
		}

		public SortedList<UInt16, CatalogueID> CatalogueIDList
		{
			get
			{
				return sortedSerial;
			}
		}

		public IDictionary<UInt16, CatalogueMetadata> CatalogueMetadataTable
		{
			get
			{
				return sortedCatalogueMetadata;
			}
		}

		public void Reset()
		{
			sortedCatalogueList = new SortedList<DateTime, CatalogueID>();
			sortedSerial = new SortedList<UInt16, CatalogueID>();
			sortedCatalogueMetadata = new SortedList<UInt16, CatalogueMetadata>();
			backupLocationInfoTable = new Dictionary<UInt16, BackupLocationInfo>();
			errorDict = new Dictionary<FileCatalogueErrorType, IEnumerable<Path>>();
		}

		public IDictionary<UInt16, BackupLocationInfo> BackupLocationInfoTable
		{
			get
			{
				return backupLocationInfoTable;
			}
		}

		public CatalogueID MostRecentCatalogue
		{
			get
			{
				CatalogueID returnValue = null;

				foreach ( KeyValuePair<DateTime, CatalogueID> kvp in sortedCatalogueList )
				{
					// Ends on the last, latest entry, and stays null when the list is empty.
					returnValue = kvp.Value;
				} // foreach

				return returnValue;
			} // get MostRecentCatalogue
		} // MostRecentCatalogue

		public UInt16 LargestSerialFound
		{
			get
			{
				// Stays 0 when no catalogue was found.
				UInt16 returnValue = 0;

				foreach ( KeyValuePair<UInt16, CatalogueID> kvp in sortedSerial )
				{
					returnValue = kvp.Key; // gets the last one
				} // foreach

				return returnValue;
			} // get LargestSerialFound
		} // LargestSerialFound

		public UInt16 NextAvailableSerial
		{
			get
			{
				// Example: a largest serial of 41 gives 42, no catalogues gives 1, and 65535 gives
				// 1 rather than overflowing to 0.
				if ( LargestSerialFound != UInt16.MaxValue )
				{
					return (UInt16)( LargestSerialFound + 1 );
				}
				else
				{
					return 1;
				}
			} // get
		} // NextSerial

		public void CompileCatalogueRepository( Path directory, IPasswordPrompter<CatalogueID> passwordPrompter )
		{
			Traverser.Traverser traverser = new FilesystemTraverser( directory );
			FilterTraverser fileTraverser = new FilterTraverser( new FilePathFilterWildcard( "*.bac" ), traverser );

			foreach ( Path catalogueFullPath in fileTraverser.GetAllFiles() )
			{

				CatalogueID ID = CatalogueID.GetCatalogueIDFromFullPath( catalogueFullPath );
				Path BACPath = Path.Empty;
				try
				{
					// The catalogue is opened from the ID derived from the file's full path.
					using ( var catalogue = new FileCatalogue( ID ) )
					{
						BACPath = catalogue.BACFilePath;

						// Catalogues that fail to open are skipped without an error entry, and the
						// using block still disposes them.
						if ( ! catalogue.Open( passwordPrompter ) )
						{
							continue;
						}

						if ( ( catalogue.Medium != FileCatalogue.MediumType.Tape ) &&
							 ( catalogue.Medium != FileCatalogue.MediumType.ZIP ) )
						{
							continue;
						}

						// Changing catalogue's backup destination
						foreach ( var destination in updatedBackupDestination )
						{
							catalogue.SetBackupDestination( destination );
						}

						// A default creation time falls back to the job run time, so metadata
						// without one still gets a sort key.
						DateTime catalogueTime = catalogue.catalogueMetadata.CreationTime == default(DateTime) ?
							catalogue.JobRunTime : catalogue.catalogueMetadata.CreationTime;

						// if there is no inconsistency in the sorted dates and sorted serials
						if ( ! sortedSerial.ContainsKey( catalogue.catalogueMetadata.Serial ) &&
							 ! sortedCatalogueList.ContainsKey( catalogueTime ) )
						{
							// The four tables gain entries together, keyed by the same serial and
							// time, so they stay aligned.
							sortedCatalogueList.Add( catalogueTime, ID );
							sortedSerial.Add( catalogue.catalogueMetadata.Serial, ID );
							sortedCatalogueMetadata.Add( catalogue.catalogueMetadata.Serial, catalogue.catalogueMetadata );
							backupLocationInfoTable.Add(catalogue.catalogueMetadata.Serial, catalogue.BackupLocationInfo);
						} // if
						// check for duplicate serial
						else if ( sortedSerial[catalogue.catalogueMetadata.Serial].Name != catalogue.CatalogueID.Name)
						{
							// The same serial under a different catalogue name is logged and
							// listed under DuplicateSerial; the same serial with the same name is
							// ignored.
							EventLog.AlternateLog( "IncZipManager.CompileCatalogueRepository",
												   String.Format( "Duplicate catalogue serial found: {0}:{1}",
																catalogue.catalogueMetadata.Serial,
																catalogue.BACFilePath.LogicalPath ) );
							if (!errorDict.ContainsKey(FileCatalogueErrorType.DuplicateSerial))
							{
								errorDict[FileCatalogueErrorType.DuplicateSerial] = new List<Path>();
							}
							((List<Path>)errorDict[FileCatalogueErrorType.DuplicateSerial]).Add(BACPath);
						} // else
					} // using
				} // try
				catch ( Exception e )
				{
					// Any exception while reading a catalogue marks it Corrupted; BACPath is still
					// empty if the catalogue could not be constructed.
					EventLog.AlternateLog( "IncZipManager.CompileCatalogueRepository",
										   String.Format( "Corrupted catalogue {0}:{1}",
														  BACPath.LogicalPath,
														  e.ToString() ) );
					if (!errorDict.ContainsKey(FileCatalogueErrorType.Corrupted))
					{
						errorDict[FileCatalogueErrorType.Corrupted] = new List<Path>();
					}
					((List<Path>)errorDict[FileCatalogueErrorType.Corrupted]).Add(BACPath);
				}
			} // foreach

			if ( MostRecentCatalogue != null )
			{
				// The path table comes only from the newest catalogue; a false result lists that
				// catalogue's .bac path under DuplicateItem.
				var result = generatePathCatalogueDict( MostRecentCatalogue, passwordPrompter );

				if ( ! result )
				{
					if (!errorDict.ContainsKey(FileCatalogueErrorType.DuplicateItem))
					{
						errorDict[FileCatalogueErrorType.DuplicateItem] = new List<Path>();
					}
					var catalogueItemPath = MostRecentCatalogue.Directory / new Path.Component(MostRecentCatalogue.Name + ".bac");
					((List<Path>)errorDict[FileCatalogueErrorType.DuplicateItem]).Add(catalogueItemPath);
				}

			}
			else
			{
				// An empty table keeps PathCatalogueDict usable when nothing was found.
				pathCatalogueDict = new PathCatalogueSerialTable();
				EventLog.AlternateLog( "IncZipManager.CompileCatalogueRepository",
									   String.Format( "The most recent catalogue in {0} is null",
													  directory.LogicalPath ) );
			} // else

			EventLog.AlternateLog( "IncZipManager.CompileCatalogueRepository",
									getAllCatalogueNamesInAString(directory) );
		} // CompileCatalogueRepository

		private String getAllCatalogueNamesInAString(Path directory)
		{
			StringBuilder sb = new StringBuilder();
			// Example output: In X, found A (3), B (4), with entries ordered by serial and ending
			// in a trailing separator.
			sb.Append( String.Format( "In {0}, found ", directory.LogicalPath ) );
			foreach ( var kvp in CatalogueIDList )
			{
				sb.Append( String.Format( "{0} ({1}), ", kvp.Value.Name, kvp.Key ) );
			}

			return sb.ToString();
		} // getAllCatalogueNamesInAString

		public PathCatalogueSerialTable PathCatalogueDict
		{
			get
			{
				return pathCatalogueDict;
			}
		} // PathCatalogueDict

		private Boolean generatePathCatalogueDict( CatalogueID catID, IPasswordPrompter<CatalogueID> passwordPrompter )
		{
			Boolean result;

			using ( FileCatalogue fc = new FileCatalogue( catID ) )
			{
				// The catalogue is disposed once the table has been generated from it.
				pathCatalogueDict = new PathCatalogueSerialTable();
				result = pathCatalogueDict.GenerateFromFileCatalogue( fc, passwordPrompter );
			}

			return result;
		} // GeneratePathCatalogueDict

		public Int32 NumberOfCataloguesFound
		{
			get
			{
				// Counts catalogues indexed by serial, not every file scanned.
				return sortedSerial.Count;
			}
		} // NumberOfCataloguesFound

		#region IDisposable Members

		public void Dispose()
		{
			if ( pathCatalogueDict != null )
			{
				pathCatalogueDict.Dispose();
			}
		} // Dispose

		#endregion
	}
}
