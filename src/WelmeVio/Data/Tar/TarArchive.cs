using System;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Storage;



namespace WelmeVio.Data.Tar
{
	/// <summary>
	/// This class is a combination of the tar file itself and its virutal
	/// content. It represents the virtual content of a Tar that is the first
	/// tarred file in the tar structure.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class extends the TarredFolder class because physically there is
	/// no difference between the virtual content folder <see cref="TarArchive"/>
	/// and a tarred folder <see cref="TarredFolder"/>.
	/// </para>
	/// </remarks>
	public partial class TarArchive : TarredFolder, IBatchUpdateable
	{
		/// <summary>
		/// Initiaizes a new instance of the class.
		/// </summary>
		/// <param name="tarFile">The actual tar file on disk.</param>
		public TarArchive(AbstractFile tarFile)
			: this(FileSystemEvents.Empty, null, tarFile)
		{
		}



		/// <summary>
		/// Gets or sets whether or not to ignore tarred file positions. This means that
		/// the tarred files will simply be added to the tar file as they are added.
		/// Set this property to true to ignore headers and make things run faster for big
		/// files since no buffering is necessary anymore to ensure ordering. Do not activate
		/// this property if your file can exceed 2gb because in that instance headers are 
		/// needed to calculate the file sizes.
		/// </summary>
		public static bool IgnoreEndingHeaders
		{
			// This is a static setting on TarStorageHandler, so it affects every TarArchive in the
			// process, not one instance.
			get
			{
				// Reads the shared static value stored in TarStorageHandler.
				return TarStorageHandler.IgnoreEndingHeaders;
			}
			set
			{
				// Per the summary, leave this off when a file may exceed 2 GB, since the headers
				// are then needed to work out file sizes.
				TarStorageHandler.IgnoreEndingHeaders = value;
			}
		}

		/// <summary>
		/// Gets or sets the default temp folder used by the archives.
		/// </summary>
		public new static AbstractFolder DefaultTempFolder
		{
			get
			{
				// Reads the shared default held by StorageHandler.
				return StorageHandler.DefaultTempFolder;
			}
			set
			{
				// Changes the default for every archive that has no temp folder of its own.
				StorageHandler.DefaultTempFolder = value;
			}
		}


		
		/// <summary>
		/// Gets or sets the temp folder used by this archive.
		/// </summary>
		public new AbstractFolder TempFolder
		{
			get
			{
				// The folder is read from this archive's handler rather than from the base class
				// property, which "new" hides.
				return TarHandler.TempFolder;
			}
			set
			{
				// Setting it changes only this archive's handler, not the shared default.
				TarHandler.TempFolder = value;
			}
		}

		/// <summary>
		/// Gets a parent of this instance that implements the <see cref="IBatchUpdateable"/> interface.
		/// </summary>
		protected override IBatchUpdateable BatchUpdateable
		{
			get
			{
				// The archive is its own batch target, so tarred items inside it batch their
				// updates through this instance.
				return this;
			}
		}



		/// <summary>
		/// Begins an update batch using empty objects.
		/// </summary>
		public void BeginUpdate()
		{
			// Passing null starts the batch with no event session, so no progress is reported.
			this.TarHandler.BeginUpdate(null);
		}

		/// <summary>
		/// Begins an update batch.
		/// </summary>
		/// <param name="events">The event object to use for the operations to be performed during the batch.</param>
		/// <param name="userData">Some user defined data to pass along with events.</param>
		public void BeginUpdate(FileSystemEvents events, object userData)
		{
			// A null events object is rejected; use the overload without parameters for a batch
			// with no notifications.
			if(events == null)
				throw new ArgumentNullException("events");

			// A session tied to this archive and the caller's userData carries the events for the
			// batch.
			this.TarHandler.BeginUpdate(events.CreateSession(this, userData));
		}


		/// <summary>
		/// Ends an update batch using empty object (no event notification mechanism).
		/// </summary>
		public void EndUpdate()
		{
			// Must pair with a BeginUpdate; the null session means no events are raised.
			this.TarHandler.EndUpdate(null);
		}

		/// <summary>
		/// Ends the current update batch.
		/// </summary>
		/// <param name="events">The event object to use for the operations to be performed during the batch.</param>
		/// <param name="userData">Some user defined data to pass along with events.</param>
		public void EndUpdate(FileSystemEvents events, object userData)
		{
			if(events == null)
				throw new ArgumentNullException("events");

			// A new session is created to end the batch rather than reusing the one from
			// BeginUpdate.
			this.TarHandler.EndUpdate(events.CreateSession(this, userData));
		}
	}
}
