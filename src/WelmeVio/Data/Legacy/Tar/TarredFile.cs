using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Storage;
using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.Legacy.Tar
{
    /// <summary>
    /// Represents an <see cref="AbstractFile"/>-derived object that can be a member of a <see cref="TarArchive"/>.
    /// </summary>
    /// <examples>
    /// The following example write data to a tarred file which is member of a tar archive.
    /// 
    /// <code>
    /// TarArchive tarArchive = new TarArchive( new DiskFile( "InputTar.tar" ) );
    /// AbstractFile progressionLog = new TarredFile( tarArchive, "logs/ProgressReport.log" );
    /// using ( Stream writeStream = progressionLog.OpenWrite( true ) )
    /// {
    ///    using ( Stream sourceStream = ... )
    ///    {
    ///       StreamUtilities.Copy( sourceStream, writeStream );
    ///    }
    /// }
    /// </code>
    /// </examples>
    /// <seealso cref="WelmeVio.Data.Legacy.Tar">Overview of the WelmeVio.Data.Legacy.Tar namespace.</seealso>
    public class TarredFile : AbstractFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TarredFile"/> class.
        /// </summary>
        /// <param name="tarFile">
        /// The host file of the tar file where the file will be located.
        /// </param>
        /// <param name="fileName">
        /// The full name of the file.
        /// </param>
        public TarredFile( AbstractFile tarFile, string fileName )
            : this( FileSystemEvents.Empty, null, tarFile, fileName )
        {
        }

        /// <summary> 
        /// Instance of the low-level <see cref="TarStorageHandler"/> object
        /// used to handle the item.
        /// </summary>
        private TarStorageHandler m_handler = null;

        /// <summary> 
        /// The path of this <see cref="TarredFile"/>, relative to the root folder of the tarred folder.
        /// </summary>
        private string m_fullName = String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="TarredFile"/> class.
        /// </summary>
        /// <param name="events">
        /// The file system event arguments object to use while the file is manipulated.
        /// </param>
        /// <param name="userData">
        /// The object to use as user data in the file system event arguments object.
        /// </param>
        /// <param name="tarFile">
        /// The tar file that contains the object.
        /// </param>
        /// <param name="fileName">
        /// The full name of the file.
        /// </param>
        public TarredFile( FileSystemEvents events, object userData, AbstractFile tarFile, string fileName )
        {
            // Every check runs before the session is created and the handler is looked up, so bad
            // arguments never touch the archive.
            if ( tarFile == null )
            {
                throw new ArgumentNullException( "tarFile" );
            }
            if ( fileName == null )
            {
                throw new ArgumentNullException( "fileName" );
            }
            // An empty name is rejected before trimming, with its own message, separately from
            // names made only of whitespace.
            if ( fileName.Length == 0 )
            {
                throw new ArgumentException( "The fileName cannot be empty.", "fileName" );
            }

            // Only trailing whitespace is removed; leading spaces stay part of the stored name.
            fileName = fileName.TrimEnd(); // trim only from the end of string
            // A name such as "   " is non-empty before trimming and empty after it, so it is
            // rejected here.
            if ( fileName.Length == 0 )
            {
                throw new ArgumentException( "The file name is empty or contains only whitespace.", "fileName" );
            }
            // Invalid characters are checked before '/' is turned into the platform separator.
            if ( fileName.IndexOfAny( InvalidChars ) != -1 )
            {
                throw new ArgumentException( "The file name contains invalid characters.", "fileName" );
            }
            // Names are stored with the platform separator, so "logs/a.log" and the same name
            // using the platform separator refer to the same item.
            fileName = fileName.Replace( '/', Path.DirectorySeparatorChar );
            // A trailing separator would name a folder, which a TarredFile cannot be.
            if ( fileName.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
            {
                throw new ArgumentException( "The file name represents a folder.", "fileName" );
            }
            // Every stored name is rooted at the archive root: "logs/a.log" becomes a separator
            // followed by "logs", a separator and "a.log".
            if ( !fileName.StartsWith( Path.DirectorySeparatorChar.ToString() ) )
            {
                fileName = Path.DirectorySeparatorChar.ToString() + fileName;
            }

            // Created before the try block, so a failure in CreateSession is not passed through
            // PrepareException.
            FileSystemEventsSession session = events.CreateSession( this, userData );
            try
            {
                // The handler is looked up from the session and tar file; the lookup can throw for
                // an unreadable archive.
                m_handler = TarStorageHandler.GetStorageHandler( session, tarFile );

                m_fullName = fileName;
            }
            catch ( Exception except )
            {
                // Errors are tied to the tar file, not this item, because the object is not fully
                // built yet.
                throw this.PrepareException( except, tarFile );
            }
        }

        /// <summary>
        /// Takes the name as given: unlike the public constructor it does not trim, validate,
        /// convert separators or add a leading separator.
        /// </summary>
        internal TarredFile( TarStorageHandler handler, string fileName )
        {
            if ( handler == null )
            {
                throw new ArgumentNullException( "handler" );
            }
            if ( fileName == null )
            {
                throw new ArgumentNullException( "fileName" );
            }

            // The handler is refreshed before the fields are set, so a failed refresh leaves no
            // partly built object.
            try
            {
                handler.Refresh( null );
            }
            catch ( Exception except )
            {
                // The tar file is named on the error because the handler has not been stored yet.
                throw this.PrepareException( except, handler.MainFile );
            }

            // Assigned only after a successful refresh.
            m_handler = handler;
            m_fullName = fileName;
        }

        /// <summary>
        /// Gets the major mode number of the item if it is a linked
        /// device.
        /// </summary>
        /// <value>
        /// Returns the major mode number if the object represents
        /// a linked device. Otherwise, returns zero.
        /// </value>
        public int DeviceMajorNumber
        {
            get
            {
                try
                {
                    // Each access takes a fresh item token and disposes it, so no token is kept
                    // between calls.
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.DeviceMajorNumber;
                    }
                }
                catch ( Exception except )
                {
                    // Errors go through PrepareException so that file-system exceptions carry this
                    // item and other failures are wrapped the same way for every member.
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the minor mode number of the item if it is a linked
        /// device.
        /// </summary>
        /// <value>
        /// Returns the minor mode number if the object represents
        /// a linked device. Otherwise, returns zero.
        /// </value>
        public int DeviceMinorNumber
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.DeviceMinorNumber;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets or sets the Group ID (GID) of the item.
        /// </summary>
        /// <value>
        /// Returns the GID of the object.
        /// </value>
        public int GroupID
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.GroupID;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        // The value is set through the token; when it reaches the archive depends
                        // on the handler and any open batch update.
                        handlerToken.TarItemHandler.GroupID = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets or sets the group name of the item.
        /// </summary>
        /// <value>
        /// Returns the group name of the object.
        /// </value>
        public string GroupName
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.GroupName;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        handlerToken.TarItemHandler.GroupName = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the header type of the file.
        /// </summary>
        public HeaderType HeaderType
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.HeaderType;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="AbstractFile"/> that hosts this item.
        /// </summary>
        /// <value>
        /// Returns the <see cref="AbstractFile"/> that hosts this item.
        /// </value>
        public override AbstractFile HostFile
        {
            get
            {
                try
                {
                    // Goes through the handler and needs no item token, so it works whether or not
                    // the item exists in the archive.
                    return m_handler.MainFile;
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the link name of the item if it is a link.
        /// </summary>
        /// <value>
        /// Returns the link name if the object represents a link. Otherwise,
        /// returns <see cref="string.Empty"/>.
        /// </value>
        public string LinkName
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.LinkName;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets or sets the Permission of the item.
        /// </summary>
        /// <value>
        /// Returns the Permission of the object.
        /// </value>
        public Permission Permissions
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.Permissions;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        handlerToken.TarItemHandler.Permissions = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets or sets the User ID (UID) of the item.
        /// </summary>
        /// <value>
        /// Returns the UID of the object.
        /// </value>
        public int UserID
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.UserID;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        handlerToken.TarItemHandler.UserID = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets or sets the user name of the item.
        /// </summary>
        /// <value>
        /// Returns the user name of the object.
        /// </value>
        public string UserName
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.UserName;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        handlerToken.TarItemHandler.UserName = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets whether a <see cref="TarredFile"/> has attributes.
        /// </summary>
        /// <value>
        /// Always returns <see langword="false"/> since a <see cref="TarredFile"/> cannot have attributes.
        /// </value>
        protected override bool DoHasAttributes
        {
            get
            {
                // Attributes are not supported, so callers should not expect the getter and setter
                // below to keep a value.
                return false;
            }

        }

        /// <summary>
        /// This property is not supported by the <see cref="TarredFile"/> class
        /// and always returns <see cref="FileAttributes.Normal"/>.
        /// </summary>
        /// <value>
        /// Always returns <see cref="FileAttributes.Normal"/> and throws a <see cref="FileSystemNotSupportedException"/> when set.
        /// </value>
        protected override FileAttributes DoAttributes
        {
            get
            {
                return FileAttributes.Normal;
            }

            set
            {
                // The getter returns Normal but any set throws, so copying attributes onto a
                // tarred file must check DoHasAttributes first.
                throw new FileSystemNotSupportedException( "A TarredFile does not support attributes.", this );
            }
        }

        /// <summary>
        /// Gets a value indicating whether the object has a concept of CreationDateTime.
        /// </summary>
        /// <value>
        /// Always returns <see langword="false"/> since a <see cref="TarredFile"/> cannot have a CreationDateTime.
        /// </value>
        protected override bool DoHasCreationDateTime
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This property is not supported by the <see cref="TarredFile"/> class
        /// and always returns <see cref="DateTime.MinValue"/>.
        /// </summary>
        /// <value>
        /// Always returns <see cref="DateTime.MinValue"/> and throws a <see cref="FileSystemNotSupportedException"/> when set.
        /// </value>
        protected override DateTime DoCreationDateTime
        {
            get
            {
                return DateTime.MinValue;
            }

            set
            {
                // Only the last write time can be stored for a tarred file; creation time is
                // rejected on set.
                throw new FileSystemNotSupportedException( "A TarredFile does not support a CreationDateTime.", this );
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating whether the item exists.
        /// </summary>
        /// <value>
        /// Returns <see langword="true"/> if the item exists in the tar archive; otherwise, <see langword="false"/>.
        /// </value>
        protected override bool DoExists
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        // Asks the handler for the item, so a name given at construction can refer
                        // to an item that is not in the archive yet.
                        return handlerToken.TarItemHandler.Exists;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the fully-qualified name of the object.
        /// </summary>
        /// <value>
        /// Returns the full name of the item within the tar archive.
        /// </value>
        /// <seealso cref="FileSystemItem.Name"/>
        /// <seealso cref="FileSystemItem.ParentFolder"/>
        protected override string DoFullName
        {
            get
            {
                try
                {
                    // Returns the stored, separator-normalized name, which always begins with a
                    // separator when built by the public constructor.
                    return m_fullName;
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets whether a <see cref="TarredFile"/> has a LastAccessDateTime.
        /// </summary>
        /// <value>
        /// Always returns <see langword="false"/> since a <see cref="TarredFile"/> cannot have a LastAccessDateTime.
        /// </value>
        protected override bool DoHasLastAccessDateTime
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This property is not supported by the <see cref="TarredFile"/> class
        /// and always returns <see cref="DateTime.MinValue"/>.
        /// </summary>
        /// <value>
        /// Always returns <see cref="DateTime.MinValue"/> and throws a <see cref="FileSystemNotSupportedException"/> when set.
        /// </value>
        protected override DateTime DoLastAccessDateTime
        {
            get
            {
                return DateTime.MinValue;
            }

            set
            {
                // Setting the last access time always throws; only the last write time is kept.
                throw new FileSystemNotSupportedException( "A TarredFile does not support a LastAccessDateTime.", this );
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> (local time) when the item was last modified.
        /// </summary>
        /// <value>
        /// Returns the <see cref="DateTime"/> in local time when the item was last modified.
        /// </value>
        protected override DateTime DoLastWriteDateTime
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        return handlerToken.TarItemHandler.LastModifiedDateTime;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }

            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        handlerToken.TarItemHandler.LastModifiedDateTime = value;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the name of the item represented by the current <see cref="FileSystemItem"/>.
        /// </summary>
        /// <value>
        /// Always returns the name of the object without any leading path.
        /// </value>
        protected override string DoName
        {
            get
            {
                try
                {
                    // Path.GetFileName drops the leading path; ReplaceNull keeps the result from
                    // being null.
                    return StringCheck.ReplaceNull( Path.GetFileName( m_fullName ) );
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
            set
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        // The new name is placed in the current parent folder, so a value
                        // containing separators would also move the item down a folder.
                        string newFullName = handlerToken.ItemHandler.ParentFullName + value;
                        handlerToken.ItemHandler.RenameTo( newFullName );
                        // Updated only after RenameTo succeeds; if it throws, the object still
                        // refers to the old name.
                        m_fullName = newFullName;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the parent folder instance of the current <see cref="AbstractFile"/>.
        /// </summary>
        /// <value>
        /// Returns the <see cref="TarArchive"/> itself if the item is at the root of the archive; otherwise, the <see cref="TarredFolder"/> that contains the item.
        /// </value>
        protected override AbstractFolder DoParentFolder
        {
            get
            {
                try
                {
                    // For a root-level item such as a separator followed by "a.log", the parent
                    // name is just the separator, length 1.
                    string parentFullName = StorageItemHandler.GetParentFullName( m_fullName );
                    if ( parentFullName.Length == 1 )
                    {
                        // A single separator means the parent is the root of the archive
                        return new TarArchive( m_handler );
                    }
                    // A new object is built on each call, so two reads return separate instances
                    // that share the same handler.
                    return new TarredFolder( m_handler, parentFullName );
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the root of the folder hierarchy associated with the file, or if the file
        /// object refers to a root folder itself, returns the object itself.
        /// </summary>
        /// <value>
        /// Returns the <see cref="TarArchive"/> that contains the item.
        /// </value>
        protected override AbstractFolder DoRootFolder
        {
            get
            {
                try
                {
                    // Each call builds a new TarArchive over the same handler; IsSameAs compares
                    // handlers, not instances.
                    return new TarArchive( m_handler );
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the size in bytes of the file.
        /// </summary>
        /// <value>
        /// Returns the number of bytes of data the file holds.
        /// </value>
        protected override long DoSize
        {
            get
            {
                try
                {
                    using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                    {
                        // A missing item throws here instead of returning a size.
                        if ( !handlerToken.ItemHandler.Exists )
                        {
                            throw new ItemDoesNotExistException( this );
                        }
                        return handlerToken.TarItemHandler.Size;
                    }
                }
                catch ( Exception except )
                {
                    throw this.PrepareException( except );
                }
            }
        }

        /// <summary>
        /// Gets the offset in the underlying stream where this object is located.
        /// </summary>
        /// <value>
        /// The offset in the underlying stream where this object is located.
        /// </value>
        internal long StorageOffset
        {
            get
            {
                // Not wrapped in PrepareException, so any handler error reaches the caller without
                // being converted.
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    return handlerToken.TarItemHandler.StorageOffset;
                }
            }
        }

        /// <summary>
        /// Builds the list of <see cref="FileSystemItem"/>s to process, ordering them by their
        /// position in the tar archive when this file is the source.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        /// <param name="destination">
        /// The destination item of the operation.
        /// </param>
        /// <param name="forward">
        /// <see langword="true"/> if this item is the source of the operation.
        /// </param>
        /// <param name="recursive">
        /// <see langword="false"/> to retrieve only top-level folder items; otherwise, <see langword="true"/>.
        /// </param>
        /// <param name="includeFolders">
        /// <see langword="false"/> to exclude the subfolders of the referenced folder from the enumeration, or <see langword="true"/> to include them.
        /// </param>
        /// <param name="filters">
        /// Filters to customize the enumeration.
        /// Use <see cref="Filter.NoCondition"/> to avoid filtering results.
        /// </param>
        protected internal override void BuildList( FileSystemEventsSession session, FileSystemItem destination, bool forward, bool recursive, bool includeFolders, params Filter[] filters )
        {
            // When this file is the source, items are ordered by their place in the archive, which
            // lets the archive be read in order.
            if ( forward )
            {
                session.AssignComparer( TarredItemComparer.DefaultComparer );
            }
            base.BuildList( session, destination, forward, recursive, includeFolders, filters );
        }

        /// <summary>
        /// Applies the properties of the file system object at the specified path to the current <see cref="FileSystemItem"/>.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        /// <param name="sourceItem">
        /// The file system object that is the source of the copy.
        /// </param>
        /// <remarks>
        /// Only the LastWriteDateTime is applied, since a <see cref="TarredFile"/> has no other date properties available.
        /// The size of the source file is recorded as the expected size of the item.
        /// </remarks>
        protected override void DoApplyPropertiesFrom( FileSystemEventsSession session, FileSystemItem sourceItem )
        {
            if ( sourceItem.HasLastWriteDateTime )
            {
                // MinValue is the value returned for unsupported dates, so it is skipped instead
                // of being copied.
                if ( sourceItem.LastWriteDateTime != DateTime.MinValue )
                {
                    try
                    {
                        LastWriteDateTime = sourceItem.LastWriteDateTime;
                    }
                    catch ( FileSystemNotSupportedException )
                    {
                        //do nothing if the property can't be set
                    }
                }
            }

            try
            {
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    // The cast assumes the source is an AbstractFile; any other item throws an
                    // InvalidCastException, which PrepareException then wraps.
                    handlerToken.TarItemHandler.TarItem.ExpectedSize = ( (AbstractFile)sourceItem ).Size;
                }
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Applies the properties of this object to the specified target item.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        /// <param name="targetItem">
        /// The file system object that is the target of the copy.
        /// </param>
        /// <remarks>
        /// <para>
        /// A <see cref="TarredFile"/> object will do nothing since it has no properties to apply that would make sense outside of the context of a tar archive.
        /// </para>
        /// </remarks>
        protected override void DoApplyPropertiesTo( FileSystemEventsSession session, FileSystemItem targetItem )
        {
        }

        /// <summary>
        /// Creates <see cref="TarredFile"/> at the location specified when it was constructed.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        protected internal override void DoCreate( FileSystemEventsSession session )
        {
            try
            {
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    // Creating a name that already exists throws instead of replacing the existing
                    // item.
                    if ( handlerToken.ItemHandler.Exists )
                    {
                        throw new ItemAlreadyExistsException( this );
                    }

                    // The parent check comes after the existence check, so an existing item is
                    // reported as such even when its parent is missing.
                    if ( !this.ParentFolder.Exists )
                    {
                        throw new FileSystemInternalException( "An unexpected attempt was made to create an item in a folder that does not exist.", this );
                    }

                    handlerToken.TarItemHandler.Create();
                }
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Deletes the item represented by the derived <see cref="FileSystemItem"/> object from the tar archive.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        protected internal override void DoDelete( FileSystemEventsSession session )
        {
            try
            {
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    // Deleting a missing item throws instead of doing nothing.
                    if ( !handlerToken.ItemHandler.Exists )
                    {
                        throw new ItemDoesNotExistException( this );
                    }
                    handlerToken.TarItemHandler.Delete();
                }
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Returns a read-only <see cref="Stream"/> of the underlying data with sharing.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
		/// </param>
		/// <param name="share">
		/// A <see cref="FileShare"/> specifying the type of access other threads have to the file. This parameter must be one of the following constants: <see cref="FileShare.None"/>, <see cref="FileShare.Read"/>, <see cref="FileShare.Write"/>, or <see cref="FileShare.ReadWrite"/>.
		/// </param>
        /// <returns>
        /// A read-only <see cref="Stream"/> of the underlying data.
        /// </returns>
        /// <exception cref="InvalidTarStructureException">The internal structure of the tar file is invalid. The file may be corrupted, or it may not be a tar file.</exception>
        protected override Stream DoOpenRead( FileSystemEventsSession session, FileShare share )
        {
            try
            {
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    // The token is disposed when this method returns, while the stream stays open
                    // for the caller.
                    return handlerToken.TarItemHandler.OpenRead( session, share );
                }
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Returns a writeable <see cref="Stream"/> to modify the data in the file.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        /// <param name="overwrite">
        /// <see langword="false"/> to append the data to the end of an existing <see cref="TarredFile"/>. This parameter must be <see langword="true"/> for tar files.
        /// </param>
        /// <param name="share">
        /// A <see cref="FileShare"/> specifying the type of access other threads have to the file. This parameter must be <see cref="FileShare.None"/> for tar files.
        /// </param>
        /// <returns>
        /// A writeable <see cref="Stream"/> to modify the data in the file.
        /// </returns>
        /// <exception cref="InvalidTarStructureException">The internal structure of the tar file is invalid. The file may be corrupted, or it may not be a tar file.</exception>
        /// <remarks>
        /// For tar files, specifying a value other than <see cref="FileShare.None"/> in the share parameter or <see langword="false"/> in the <paramref name="overwrite"/> parameter will throw a <see cref="FileSystemNotSupportedException"/>.
        /// </remarks>
        protected override Stream DoOpenWrite( FileSystemEventsSession session, bool overwrite, FileShare share )
        {
            // Both argument checks run before any token is taken, so unsupported modes fail
            // without touching the archive.
            if ( !overwrite )
            {
                // Tar entries can only be rewritten whole; appending is not supported.
                throw new FileSystemNotSupportedException( "Cannot open a TarredFile for appending.", this );
            }
            if ( share != FileShare.None )
            {
                // Any sharing mode other than FileShare.None is rejected.
                throw new FileSystemNotSupportedException( "Cannot open a TarredFile for writing with sharing.", this );
            }

            try
            {
                using ( TarStorageItemHandlerToken handlerToken = m_handler.GetItemToken( m_fullName ) )
                {
                    return handlerToken.TarItemHandler.OpenWrite( session );
                }
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Forces a reload of the item from the disk if it has been cached.
        /// </summary>
        /// <param name="session">
        /// An <see cref="FileSystemEventsSession"/> describing the object.
        /// </param>
        protected override void DoRefresh( FileSystemEventsSession session )
        {
            try
            {
                m_handler.Refresh( session );
            }
            catch ( Exception except )
            {
                throw this.PrepareException( except );
            }
        }

        /// <summary>
        /// Determines whether the specified path is a rooted path.
        /// </summary>
        /// <param name="path">
        /// The file or folder to check.
        /// </param>
        /// <returns>
        /// Always returns <see langword="false"/> because a TarredFile object is never rooted.
        /// </returns>
        protected override bool IsPathRooted( string path )
        {
            // Paths inside an archive are never treated as rooted, even though stored names start
            // with a separator.
            return false;
        }

        /// <summary>
        /// Compares the current object to the specifed <see cref="FileSystemItem"/> instance to determine whether it is the same as the
        /// <see cref="TarredFile"/> it represents.
        /// </summary>
        /// <param name="target">
        /// The <see cref="TarredFile"/> to use in the comparison.
        /// </param>
        /// <returns>
        /// A value indicating whether the two items are equal.
        /// </returns>
        protected override bool IsSameAs( FileSystemItem target )
        {
            if ( target == null )
            {
                return false;
            }

            TarredFile tarTarget = target as TarredFile;
            // Two items are the same only when they share one handler instance and have the same
            // stored name; the comparison is case-sensitive and equal names on different handlers
            // do not match.
            return tarTarget != null && ( object )m_handler == ( object )tarTarget.m_handler && m_fullName == tarTarget.m_fullName;
        }

        /// <summary>
        /// Done to allow assignment of the tar file as item in case of filesystem exception.
        /// </summary>
        private Exception PrepareException( Exception except, AbstractFile tarFile )
        {
            // Used while the object is being built, so the tar file is named on errors instead of
            // this item.
            FileSystemException fsexcept = except as FileSystemException;

            if ( fsexcept != null )
            {
                // An item already set by an inner layer is kept, and only a missing one is filled
                // in.
                if ( fsexcept.Item == null )
                {
                    fsexcept.Item = tarFile;
                }
                return fsexcept;
            }
            else if ( except is NotSupportedException )
            {
                return new FileSystemNotSupportedException( tarFile, except );
            }
            else if ( ExceptionFilter.IsPublicException( except ) )
            {
                return except;
            }
            else
            {
                return new FileSystemInternalException( tarFile, except );
            }
        }

        /// <summary>
        /// Done to allow assignment of this item in case of filesystem exception.
        /// </summary>
        private Exception PrepareException( Exception except )
        {
            // Same rules as the overload above, except that this item is named on errors.
            FileSystemException fsexcept = except as FileSystemException;

            if ( fsexcept != null )
            {
                if ( fsexcept.Item == null )
                {
                    fsexcept.Item = this;
                }
                return fsexcept;
            }
            else if ( except is NotSupportedException )
            {
                return new FileSystemNotSupportedException( this, except );
            }
            else if ( ExceptionFilter.IsPublicException( except ) )
            {
                return except;
            }
            else
            {
                return new FileSystemInternalException( this, except );
            }
        }
    }
}
