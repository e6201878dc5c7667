/*
 * Hands file comparison to a handler. The session supplies the files, the files to compare and the
 * master index, and the handler reports its results through FilesEqualToMaster.
 * SetCompareFileDataArgs fills these session fields before OnCompareFileData fires.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationCompareFileDataEventArgs.
	/// </summary>
	public class SynchronizationCompareFileDataEventArgs : SynchronizationEventArgs
	{
		public SynchronizationCompareFileDataEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		
		public bool ComponentComparesFiles
		{
			get
			{
				// Stored in the session's Cancel field, so this flag and the Cancel properties of
				// the other args objects read and write the same value.
				return SessionInternal.Cancel;
			}
			set
			{
				SessionInternal.Cancel = value;
			}
		}
		
		public int MasterFileIndex
		{
			get
			{
				return SessionInternal.MasterIndex;
			}
		}
		public AbstractFile MasterFile
		{
			get
			{
				int i = MasterFileIndex;
				if (i < 0)
				{
					return null;
				}
				return Files[i];
			}
		}
		public AbstractFile[] Files
		{
			get
			{
				return SessionInternal.Files;
			}
		}
		public AbstractFile[] FilesToCompare
		{
			get
			{
				return SessionInternal.FilesToCompare;
			}
		}
		
		public bool[] FilesEqualToMaster
		{
			get
			{
				return SessionInternal.FilesEqualToMaster;
			}
			set
			{
				SessionInternal.FilesEqualToMaster = value;
			}
		}

		public DateTime LastSynchronizationDate
		{
			get
			{
				return SessionInternal.LastSynchronizationDate;
			}
		}
		
		public string SynchronizationName
		{
			get
			{
				return SessionInternal.Name;
			}
			set
			{
				SessionInternal.Name = value;
			}
		}
	}
}
