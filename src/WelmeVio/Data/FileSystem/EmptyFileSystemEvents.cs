using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.FileSystem
{
	/// <summary>
	/// This class is used when the filesystem does not provide any interface for
	/// receiving events from the FileSystem classes.
	/// </summary>
	/// <remarks>
	/// All the class' methods are implemented to do absolutely nothing.
	/// </remarks>
	internal class EmptyFileSystemEvents : FileSystemEvents
	{
		/// <summary>
		/// Initializes a new instance of the EmptyFileSystemEvents class.
		/// </summary>
		public EmptyFileSystemEvents()
		{
		}

		/// <summary>
		/// Initializes a new FileSystemEventsSession instance.
		/// </summary>
        /// <param name="sender">The caller of the operation</param>
        /// <param name="userData">Always null. Anything else is invalid</param>
        /// <returns>The session associated with the mounting of this item</returns>
		public override FileSystemEventsSession CreateSession( object sender, object userData )
		{
            // This sink has no place for user data, so anything other than null is rejected as a
            // misuse.
            if (userData != null)
                throw new FileSystemInternalException("An EmptyFileSystemEvents cannot be matched with user data.");

            // Just return a new session
            return new FileSystemEventsSession(this, sender);
		}

        /// <summary>
        /// Sub-operations are ignored because no listener is attached.
        /// </summary>
        public override void BeginSubOperation()
        {
            // Do nothing
        }

        public override void EndSubOperation()
        {
            // Do nothing
        }

        /// <summary>
        /// Each Wants flag returns false, so callers can skip building event arguments that would
        /// be thrown away.
        /// </summary>
        protected internal override bool WantsScanningFolder
        {
            get
            {
                return false;
            }
        }

        protected internal override bool WantsItemProgression
        {
            get
            {
                return false;
            }
        }

        protected internal override bool WantsByteProgression
        {
            get
            {
                return false;
            }
        }

        protected internal override bool WantsItemException
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Never called when the Wants flags are honoured; it is kept empty as a fallback.
        /// </summary>
        protected internal override void OnByteProgression(object sender, ByteProgressionEventArgs e)
        {
            // Do nothing
        }

        protected internal override void OnItemProgression(object sender, ItemProgressionEventArgs e)
        {
            // Do nothing
        }

        protected internal override void OnScanningFolder(object sender, ScanningFolderEventArgs e)
        {
            // Do nothing
        }

        protected internal override void OnItemException(object sender, ItemExceptionEventArgs e)
        {
            // Do nothing
        }
    }
}
