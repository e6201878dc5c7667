/*
 * Exposes the synchronization's metadata to load and save handlers. The item, file, XML reader and
 * writer, name and last date are all session fields that SetMetaDataSaveArgs or
 * SetMetaDataLoadArgs filled, and a handler may replace any of them. The session creates one
 * instance for saving, while loading uses the derived load args.
 */
using System;
using WelmeVio.Data.FileSystem;
using System.Xml;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationMetaDataEventArgs.
	/// </summary>
	public class SynchronizationMetaDataEventArgs : SynchronizationEventArgs
	{
		public SynchronizationMetaDataEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}

		public FileSystemItem MetaDataItem
		{
			get
			{
				return SessionInternal.MetaDataItem;
			}
			set
			{
				SessionInternal.MetaDataItem = value;
			}
		}
		public AbstractFile MetaDataFile
		{
			get
			{
				return SessionInternal.MetaDataFile;
			}
			set
			{
				SessionInternal.MetaDataFile = value;
			}
		}
		public XmlReader MetaDataXmlReader
		{
			get
			{
				return SessionInternal.MetaDataReader;
			}
			set
			{
				SessionInternal.MetaDataReader = value;
			}
		}
		public XmlWriter MetaDataXmlWriter
		{
			get
			{
				return SessionInternal.MetaDataWriter;
			}
			set
			{
				SessionInternal.MetaDataWriter = value;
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
		public DateTime LastSynchronizationDate
		{
			get
			{
				return SessionInternal.LastSynchronizationDate;
			}
			// The session starts this at DateTime.MaxValue, and it keeps that value until a Set
			// call or a handler stores a date.
			set
			{
				SessionInternal.LastSynchronizationDate = value;
			}
		}
		private object LastSynchronizationChecksums
		{
			get
			{
				return SessionInternal.LastSynchronizationChecksums;
			}
			set
			{
				SessionInternal.LastSynchronizationChecksums = value;
			}
		}
		
		/// <summary>
		/// Starts as true in the session constructor; a handler can change it, and the flag is
		/// shared with the other metadata args.
		/// </summary>
		public bool ComponentAccessesMetaDataFileData
		{
			get
			{
				return SessionInternal.ComponentAccessesMetaDataFileData;
			}
			set
			{
				SessionInternal.ComponentAccessesMetaDataFileData = value;
			}
		}
	}
}
