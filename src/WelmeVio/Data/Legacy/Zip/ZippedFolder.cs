/*
 * Presents a folder inside a zip archive as an AbstractFolder, keyed by a normalized full name
 * that starts and ends with the directory separator; the root is the separator alone. Each
 * instance holds a ZipHandler obtained from ZipHandler.GetZipHandler and handed back with
 * RemoveZipHandler in its finalizer. Most properties look up the entry's ZipItemHandler by full
 * name on each access and read or write it there. Changes to the archive are bracketed by
 * AddRefModify and ReleaseModify on the handler. Exceptions pass through PrepareException, so they
 * come out as file-system exceptions naming this folder and, for zip errors, the archive.
 */
using System;
using System.Collections;
using System.IO;

using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
using Zip = WelmeVio.Data.Zip;
using Utils = WelmeVio.Data.Utils;

public class ZippedFolder : AbstractFolder
{
  /// <summary>
  /// Uses FileSystemEvents.Empty and no user data.
  /// </summary>
  public ZippedFolder( AbstractFile zipFile, string folderName ) : this( FileSystemEvents.Empty, null, zipFile, folderName )
  {
  }

  /// <summary>
  /// Public entry point: validates and normalizes folderName, then gets the handler for zipFile
  /// through an events session.
  /// </summary>
  public ZippedFolder( FileSystemEvents events, object userData, AbstractFile zipFile, string folderName )
  {
    if( events == null )
    {
      throw new ArgumentNullException( "events" );
    }

    if( zipFile == null )
    {
      throw new ArgumentNullException( "zipFile" );
    }

    if( folderName == null )
    {
      throw new ArgumentNullException( "folderName" );
    }

    // Only trailing whitespace is trimmed; leading spaces stay part of the name.
    folderName = folderName.TrimEnd();
    if( folderName.Length == 0 )
      throw new ArgumentException( "The folder name is empty or contains only whitespace.", "folderName" );

    if( folderName.IndexOfAny( InvalidChars ) != -1 )
      throw new ArgumentException( "The folder name contains invalid characters.", "folderName" );

    //convert all the slashes to backslashes.
    folderName = folderName.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );

    //must start with a slash and end with a slash.
    if( ! folderName.StartsWith( Path.DirectorySeparatorChar.ToString() ) )
      folderName = Path.DirectorySeparatorChar + folderName;
    // On Windows, "docs/sub" becomes "\docs\sub\", while "/" becomes "\", which has length 1 and
    // is treated as the root.
    if( ! folderName.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
      folderName = folderName + Path.DirectorySeparatorChar;

    FileSystemEventsSession session = events.CreateSession( this, userData );

    m_zipHandler = ZipHandler.GetZipHandler( session, zipFile );
    m_fullName = folderName;
    // A length of 1 can only be the lone separator, which is the archive root.
    m_isRoot = ( folderName.Length == 1 );
  }

  public virtual string Comment
  {
    get
    {
      try
      {
        // The root has no entry of its own, so its comment is the archive's global comment.
        if( m_isRoot )
        {
          return m_zipHandler.ZipComment;
        }
        else
        {
          return GetItemHandler().FileComment;
        }
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        if( m_isRoot )
        {
          m_zipHandler.ZipComment = value;
        }
        else
        {
          GetItemHandler().FileComment = value;
        }
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  public virtual int DiskNumber
  {
    get
    {
      try
      {
        if( m_isRoot )
        {
          // Reported 1-based, with 0 for an unknown number (UInt32.MaxValue), so a last disk
          // number of 2 reads back as 3. The root reports the archive's last disk; other folders
          // report the disk of their own entry.
          uint individualDiskNumber = m_zipHandler.LastDiskNumber;

          if( individualDiskNumber == UInt32.MaxValue )
            return 0;
          else
            return (int)( individualDiskNumber + 1 );
        }
        else
        {
          uint individualDiskNumber = GetItemHandler().DiskNumber;

          if( individualDiskNumber == UInt32.MaxValue )
            return 0;
          else
            return (int)( individualDiskNumber + 1 );
        }
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  public ExtraHeaders ExtraHeaders
  {
    get
    {
      ExtraHeaders headers = Zip.ExtraHeaders.None;

      ZipItemHandler itemHandler = m_zipHandler.GetItemHandler( m_fullName );
      foreach( ExtraHeader header in itemHandler.ExtraHeaders )
      {
        // Signatures other than these three are left out of the result.
        switch( header.Signature )
        {
          case UnicodeExtraHeader.UnicodeSignature:
            headers |= Zip.ExtraHeaders.Unicode;
            break;

          case FileTimesExtraHeader.FileTimesSignature:
            headers |= Zip.ExtraHeaders.FileTimes;
            break;

          case ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature:
            headers |= Zip.ExtraHeaders.ExtendedTimeStamp;
            break;
        }
      }

      return headers;
    }

    set
    {
      // OR-ing in the three known flags leaves the known mask unchanged only when value has no
      // other bits set. So Unicode|FileTimes passes, while any further flag is rejected.
      if( ( value | Zip.ExtraHeaders.Unicode | Zip.ExtraHeaders.FileTimes | Zip.ExtraHeaders.ExtendedTimeStamp ) != ( Zip.ExtraHeaders.Unicode | Zip.ExtraHeaders.FileTimes | Zip.ExtraHeaders.ExtendedTimeStamp ) )
      {
        throw new ArgumentException( "Unknown extra header flag.", "DefaultExtraHeaders" );
      }

      FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession( this, null );

      // The edits are bracketed by AddRefModify and ReleaseModify, and the release runs even if an
      // edit throws.
      m_zipHandler.AddRefModify( session );
      try
      {
        ZipItemHandler itemHandler = m_zipHandler.GetItemHandler( m_fullName );

        ExtraHeader header;

        // Unicode header
        header = itemHandler.ExtraHeaders.Find( UnicodeExtraHeader.UnicodeSignature );

        // Each header is added when requested and missing, and removed when present but not
        // requested. The handler is marked Dirty only when something actually changes, and the
        // same pattern repeats for FileTimes and ExtendedTimeStamp.
        if( (value & Zip.ExtraHeaders.Unicode) == Zip.ExtraHeaders.Unicode )
        {
          if( header == null )
          {
            itemHandler.ExtraHeaders.Add( new UnicodeExtraHeader() );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }
        else
        {
          if( header != null )
          {
            itemHandler.ExtraHeaders.Remove( header );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }

        // FileTimes header
        header = itemHandler.ExtraHeaders.Find( FileTimesExtraHeader.FileTimesSignature );

        if( (value & Zip.ExtraHeaders.FileTimes) == Zip.ExtraHeaders.FileTimes )
        {
          if( header == null )
          {
            itemHandler.ExtraHeaders.Add( new FileTimesExtraHeader() );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }
        else
        {
          if( header != null )
          {
            itemHandler.ExtraHeaders.Remove( header );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }

        // ExtendedTimeStamp header
        header = itemHandler.ExtraHeaders.Find( ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature );

        if( (value & Zip.ExtraHeaders.ExtendedTimeStamp) == Zip.ExtraHeaders.ExtendedTimeStamp )
        {
          if( header == null )
          {
            itemHandler.ExtraHeaders.Add( new ExtendedTimeStampExtraHeader() );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }
        else
        {
          if( header != null )
          {
            itemHandler.ExtraHeaders.Remove( header );
            m_zipHandler.Dirty = Dirtiness.Dirty;
          }
        }
      }
      finally
      {
        m_zipHandler.ReleaseModify( session );
      }
    }
  }

  public override AbstractFile HostFile
  {
    get
    {
      // The last file of the archive, as the handler tracks it.
      return m_zipHandler.LastZipFile;
    }
  }

  /// <summary>
  /// Used for names built inside this code: fullName must already be normalized, since no trimming
  /// or separator fix-up is done here.
  /// </summary>
  internal ZippedFolder( ZipHandler handler, string fullName )
  {
    if( handler == null )
    {
      throw new ArgumentNullException( "handler" );
    }

    if( fullName == null )
    {
      throw new ArgumentNullException( "fullName" );
    }

    // Obtains the handler by way of an existing one; the finalizer hands it back just as for the
    // public constructors.
    m_zipHandler = ZipHandler.GetZipHandler( handler );
    m_fullName = fullName;
    m_isRoot = ( fullName.Length == 1 );
  }

  /// <summary>
  /// Gives back the handler obtained in the constructor.
  /// </summary>
  ~ZippedFolder()
  {
    if( m_zipHandler != null )
    {
      ZipHandler.RemoveZipHandler( m_zipHandler );
    }
  }

  protected override string DoName
  {
    get
    {
      try
      {
        // Drops the trailing separator so Path.GetFileName yields the last segment: "\docs\sub\"
        // gives "sub".
        return Utils.Strings.StringCheck.ReplaceNull( Path.GetFileName( m_fullName.TrimEnd( Path.DirectorySeparatorChar ) ) );
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        ZipItemHandler itemHandler;

        itemHandler = GetItemHandler();

        // Renames by moving the entry to the parent full name plus the new name plus a separator,
        // then adopts the name the item handler now holds.
        itemHandler.FullName = ZipHandler.GetParentFullName( m_fullName ) + value + Path.DirectorySeparatorChar;

        m_fullName = itemHandler.FullName;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override string DoFullName
  {
    get
    {
      try
      {
        return m_fullName;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override FileAttributes DoAttributes
  {
    get
    {
      try
      {
        return GetItemHandler().FileAttributes;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        GetItemHandler().FileAttributes = value;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override bool DoHasCreationDateTime
  {
    get
    {
      // The root has no entry, so it has no creation time; other folders read it from their entry.
      if( DoIsRoot )
        return false;
      else
        return true;
    }
  }

  protected override DateTime DoCreationDateTime
  {
    get
    {
      try
      {
        return GetItemHandler().CreationDateTime;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        GetItemHandler().CreationDateTime = value;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override DateTime DoLastWriteDateTime
  {
    get
    {
      try
      {
        return GetItemHandler().LastModifiedDateTime;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        //min value is equal to zero in dos time, so that's a valid value and we don't need to do anything.
        if( value != DateTime.MinValue )
        {
          GetItemHandler().LastModifiedDateTime = value;
        }
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override bool DoHasLastAccessDateTime
  {
    get
    {
      // As with the creation time, only non-root folders have an entry to hold the access time.
      if( DoIsRoot )
        return false;
      else
        return true;
    }
  }

  protected override DateTime DoLastAccessDateTime
  {
    get
    {
      try
      {
        return GetItemHandler().LastAccessDateTime;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
    set
    {
      try
      {
        GetItemHandler().LastAccessDateTime = value;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override AbstractFolder DoParentFolder
  {
    get
    {
      try
      {
        // The root has no parent.
        if( this.IsRoot )
        {
          return null;
        }

        string parentName = ZipHandler.GetParentFullName( m_fullName );

        // A parent name of length 1 is the root, which is represented by ZipArchive rather than by
        // ZippedFolder.
        if( parentName.Length == 1 )
        {
          return new ZipArchive( m_zipHandler );
        }

        return new ZippedFolder( m_zipHandler, parentName );
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override AbstractFolder DoRootFolder
  {
    get
    {
      try
      {
        return new ZipArchive( m_zipHandler );
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }

  protected override bool DoExists
  {
    get
    {
      try
      {
        FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession( this, null );

        // Refresh the zip.
        m_zipHandler.Refresh( session );
        // Refresh runs before the check, so the answer reflects the handler's state after
        // refreshing.
        return GetItemHandler().Exists;
      }
      catch( Exception exception )
      {
        throw PrepareException( exception );
      }
    }
  }
  protected override FileSystemItem[] DoGetChildItems( FileSystemEventsSession session )
  {
    try
    {
      //get a list of all the child items currently in this zip archive
      ICollection childItems = GetItemHandler().ChildItems;

      ArrayList itemList = new ArrayList( childItems.Count );
      foreach( ZipItemHandler handler in childItems )
      {
        // Child handlers that don't exist are skipped; existing ones become ZippedFolder or
        // ZippedFile objects sharing this folder's handler.
        if( handler.Exists )
        {
          if( handler.IsFolder )
          {
            itemList.Add( new ZippedFolder( m_zipHandler, handler.FullName ) );
          }
          else
          {
            itemList.Add( new ZippedFile( m_zipHandler, handler.FullName ) );
          }
        }
      }

      //convert the ArrayList to a regular array of FileSystemItems
      return (FileSystemItem[])itemList.ToArray( typeof( FileSystemItem ) );

    }
    catch( Exception exception )
    {
      throw this.PrepareException( exception );
    }
  }
  protected override AbstractFile DoGetFile( FileSystemEventsSession session, string fileName )
  {
    try
    {
      // m_fullName already ends with the separator, so the file name is appended directly.
      return new ZippedFile( m_zipHandler, m_fullName + fileName );
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }
  }

  protected override AbstractFolder DoGetFolder( FileSystemEventsSession session, string folderName )
  {
    try
    {
      string childFolderName;

      // An empty name returns a new object for this same folder.
      if( folderName.Length == 0 )
      {
        childFolderName = m_fullName;
      }
      else
      {
        childFolderName = m_fullName + folderName + Path.DirectorySeparatorChar;
      }

      return new ZippedFolder( m_zipHandler, childFolderName );
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }
  }

  protected internal override void DoCreate( FileSystemEventsSession session )
  {
    try
    {
      // Creation fails if the folder already exists or its parent is missing; parent folders are
      // not created here.
      if( this.Exists == true )
      {
        throw new ItemAlreadyExistsException( this );
      }

      if( this.ParentFolder.Exists == false )
      {
        throw new FileSystemInternalException( "An unexpected attempt was made to create an item in a folder that does not exist.", this );
      }

      m_zipHandler.AddRefModify( session );

      try
      {
        GetItemHandler().Create();
      }
      finally
      {
        m_zipHandler.ReleaseModify( session );
      }
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }
  }

  protected internal override void DoDelete( FileSystemEventsSession session )
  {
    try
    {
      if( this.Exists == false )
      {
        throw new ItemDoesNotExistException( this );
      }

      // Read-only folders can't be deleted.
      if( ( this.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
      {
        throw new ItemIsReadOnlyException( this, null );
      }

      m_zipHandler.AddRefModify( session );

      try
      {
        GetItemHandler().Delete();
      }
      finally
      {
        m_zipHandler.ReleaseModify( session );
      }
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }
  }

  protected override void DoRefresh( FileSystemEventsSession session )
  {
    try
    {
      m_zipHandler.Refresh( session );
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }
  }

  protected override FileSystemItem ListCopyTo( FileSystemEventsSession session, bool replaceExistingFiles )
  {
    // Holds a stream reference on the handler for the whole base copy; it is released in finally
    // with no particular stream.
    m_zipHandler.AddRefStream( session );

    try
    {
      return base.ListCopyTo( session, replaceExistingFiles );
    }
    finally
    {
      m_zipHandler.ReleaseStream( session, null );
    }
  }

  protected override void EnsureDateIsValid( DateTime value )
  {
    //do not call the base.EnsureDateIsValid since we don't want to restrict values!
  }

  protected override bool IsSameAs( FileSystemItem target )
  {
    if( target == null )
      return false;

    ZippedFolder zFolder = target as ZippedFolder;

    if( zFolder == null )
      return false;

    // Two folders are the same only when both wrap the same handler instance and have identical
    // full names, compared ordinally and case-sensitively.
    if( m_zipHandler != zFolder.m_zipHandler )
      return false;

    return m_fullName == zFolder.m_fullName;
  }

  protected override bool IsPathRooted( string path )
  {
    // This kind of FileSystemItem does not support rooted path.
    return false;
  }

  protected override void DoApplyPropertiesTo( FileSystemEventsSession session, FileSystemItem targetItem )
  {
    try
    {
      ZippedFolder zipFolder = targetItem as ZippedFolder;

      if( zipFolder != null )
      {
        try
        {
          // Comment copying is best effort: a FileSystemException from getting or setting the
          // comment is ignored, so the base still applies the remaining properties.
          zipFolder.Comment = this.Comment;
        }
        catch( FileSystemException )
        {
          // Ignore file comment errors
        }
      }
      else
      {
        ZippedFile zipFile = targetItem as ZippedFile;

        if( zipFile != null )
        {
          try
          {
            zipFile.Comment = this.Comment;
          }
          catch( FileSystemException )
          {
            // Ignore file comment errors
          }
        }
      }
    }
    catch( Exception exception )
    {
      throw PrepareException( exception );
    }

    // Runs after the comment copy and outside the try, so its exceptions aren't passed through
    // PrepareException.
    base.DoApplyPropertiesTo( session, targetItem );
  }

  internal ZipItemHandler GetItemHandler()
  {
    // Looked up by full name on every call rather than cached.
    ZipItemHandler itemHandler = m_zipHandler.GetItemHandler( m_fullName );

    if( itemHandler == null )
    {
      throw new FileSystemInternalException( "The main ZipHandler did not return a valid ZipItemHandler." );
    }

    return itemHandler;
  }

  /// <summary>
  /// File-system exceptions are returned as they are, after filling in a missing Item and, for zip
  /// exceptions, a missing ZipFile. NotSupportedException becomes FileSystemNotSupportedException.
  /// Exceptions that ExceptionFilter marks public pass through, and anything else is wrapped in
  /// FileSystemInternalException.
  /// </summary>
  private Exception PrepareException( Exception except )
  {
    FileSystemException fsException = except as FileSystemException;
    if( fsException != null )
    {
      ZipException zipeException = except as ZipException;
      if( ( zipeException != null ) && ( zipeException.ZipFile == null ) )
      {
        zipeException.ZipFile = m_zipHandler.LastZipFile;
      }

      if( fsException.Item == null )
      {
        fsException.Item = this;
      }
      return fsException;
    }

    if( except is System.NotSupportedException )
    {
      return new FileSystemNotSupportedException( this, except );
    }

    if( ExceptionFilter.IsPublicException( except ) == true )
    {
      return except;
    }

    // To exception changed to be internal
    return new FileSystemInternalException( this, except );
  }

  /// <summary>
  /// Obtained in the constructors and given back in the finalizer.
  /// </summary>
  internal ZipHandler m_zipHandler;
  /// <summary>
  /// Normalized full name, starting and ending with the separator; the root is the separator alone.
  /// </summary>
  internal string m_fullName = string.Empty;
}
}
