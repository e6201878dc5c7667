/*
 * Serves as the base for the synchronization event args. It holds the session and forwards user
 * data, options and flags to the session's fields, so the args objects keep no copy of their own.
 * IsFirstSynchronization is the negation of the session's HasMetaData.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationEventArgs.
	/// </summary>
	public class SynchronizationEventArgs : EventArgs
	{
		public SynchronizationEventArgs(SynchronizationEventsSession session)
		{
			// Each property below dereferences the session, so a null one is rejected here.
			if (session == null)
			{
				throw new ArgumentNullException("session");
			}
			SessionInternal = session;
		}

		public object UserData
		{
			get
			{
				return SessionInternal.UserData;
			}
			set
			{
				SessionInternal.UserData = value;
			}
		}

		public bool IsPartOfAFolderSynchronization
		{
			get
			{
				return SessionInternal.IsAFolderSynchronization;
			}
		}
		
		public bool IsFirstSynchronization
		{
			get
			{
				return !SessionInternal.HasMetaData;
			}
		}
		public SynchronizationOptions Options
		{
			get
			{
				return SessionInternal.Options;
			}
			set
			{
				SessionInternal.Options = value;
			}
		}

		protected SynchronizationEventsSession SessionInternal;
	}
}
