using System;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Storage;

namespace WelmeVio.Data.Legacy.Tar
{
    /// <summary>
    /// Represents a <see cref="FileSystemFolder"/> that can contain zero or more <see cref="TarredFile"/>s
    /// and <see cref="TarredFolder"/>s.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A TarArchive object must be associated with a file that contains the real data. This backing file is specified during construction.
    /// </para>
    /// </remarks>
    /// <seealso cref="WelmeVio.Data.Legacy.Tar">Overview of the WelmeVio.Data.Legacy.Tar namespace.</seealso>
    public partial class TarArchive : TarredFolder, IBatchUpdateable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TarArchive"/> class
        /// using a <see cref="AbstractFile"/> as host file.
        /// </summary>
        /// <param name="tarFile">
        /// The host tar file.
        /// </param>
        public TarArchive( AbstractFile tarFile )
            : this( FileSystemEvents.Empty, null, tarFile )
        {
        }

        /// <summary>
        /// Gets or sets the default temporary folder
        /// used to store intermediary files.
        /// </summary>
        /// <value>
        /// The default <see cref="AbstractFolder"/> to use to store intermediary files.
        /// </value>
        /// <remarks>
        /// <para>
        /// The DefaultTempFolder is either the value assigned to it or, if none is specified, the temporary folder that is shared with all the other xceed tar and zip components.
        /// </para>
        /// </remarks>
        public static AbstractFolder DefaultTempFolder
        {
            get
            {
                // Stored in StorageHandler, so setting it here also changes the default for every
                // other component that reads StorageHandler.DefaultTempFolder.
                return StorageHandler.DefaultTempFolder;
            }
            set
            {
                StorageHandler.DefaultTempFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the header blocks at the end of the tar are ignored when it is read.
        /// </summary>
        public static bool IgnoreEndingHeaders
        {
            get
            {
                // Static and held by TarStorageHandler, so the setting applies to every archive
                // read afterwards, not just one instance.
                return TarStorageHandler.IgnoreEndingHeaders;
            }
            set
            {
                TarStorageHandler.IgnoreEndingHeaders = value;
            }
        }

        /// <summary>
        /// Gets or sets the temporary folder
        /// used to store intermediary files while performing create or modify operations.
        /// </summary>
        /// <value>
        /// The <see cref="AbstractFolder"/> to use to store intermediary files.
        /// </value>
        /// <remarks>
        /// <para>
        /// The TempFolder is either the value assigned to it or, if none is specified, the DefaultTempFolder.
        /// </para>
        /// </remarks>
        public AbstractFolder TempFolder
        {
            get
            {
                // Kept per handler; the getter reports whatever the handler resolves when no
                // folder has been assigned.
                return TarHandler.TempFolder;
            }
            set
            {
                TarHandler.TempFolder = value;
            }
        }

        /// <summary>
        /// Gets the object implementing the <see cref="IBatchUpdateable"/> interface.
        /// </summary>
        /// <value>
        /// Returns <see langword="this"/> object.
        /// Override this protected method if the <see cref="FileSystem.AbstractFolder"/>-derived class has an associated backing store for its elements which can allow multiple operations before committing.
        /// </value>
        protected override IBatchUpdateable BatchUpdateable
        {
            get
            {
                // The archive is its own batch target, so batched operations on its items go
                // through BeginUpdate and EndUpdate here.
                return this;
            }
        }

        /// <summary>
        /// Indicates that a series of operations are about to be performed
        /// using the default event parameters.
        /// </summary>
        public void BeginUpdate()
        {
            // A null session makes the handler use its default event parameters.
            TarHandler.BeginUpdate( null );
        }

        /// <summary>
        /// Indicates that a series of operations are about to be performed.
        /// </summary>
        /// <param name="events">
        /// The file system event arguments object to use while the operations are performed.
        /// </param>
        /// <param name="userData">
        /// The object to use as user data in the file system event arguments object.
        /// </param>
        public void BeginUpdate( FileSystemEvents events, object userData )
        {
            // Checked here because CreateSession is called on events in the next step.
            if ( events == null )
            {
                throw new ArgumentNullException( "events" );
            }
            // The session is bound to this archive, so events raised during the batch name the
            // archive as sender.
            TarHandler.BeginUpdate( events.CreateSession( this, userData ) );
        }

        /// <summary>
        /// Indicates that a series of operations has been performed and commits them
        /// using the default event parameters.
        /// </summary>
        public void EndUpdate()
        {
            // Commits the batch with default event parameters, the same as the BeginUpdate
            // overload without arguments.
            TarHandler.EndUpdate( null );
        }

        /// <summary>
        /// Indicates that a series of operations has been performed and commits them.
        /// </summary>
        /// <param name="events">
        /// The file system event arguments object to use while the operations are committed.
        /// </param>
        /// <param name="userData">
        /// The object to use as user data in the file system event arguments object.
        /// </param>
        public void EndUpdate( FileSystemEvents events, object userData )
        {
            // Checked here because CreateSession is called on events below.
            if ( events == null )
            {
                throw new ArgumentNullException( "events" );
            }
            // Changes made since BeginUpdate are committed under a session created for this call.
            TarHandler.EndUpdate( events.CreateSession( this, userData ) );
        }
    }
}
