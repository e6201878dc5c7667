/*
 * StorageItemHandler wraps one StorageItem and tracks whether it exists, plus a sorted list of
 * child handlers keyed by full name. Creating, deleting, renaming and opening an item all go
 * through it, and each of these brackets its work between Handler.AddReference and
 * Handler.ReleaseReference. Changes are reported through RequiresUpdate. It marks the item
 * NeedUpdate or Discarded and queues it with its own storage, or with the main storage if it has
 * none yet. Derived classes hook in through the virtual On* methods and supply IsFolder,
 * IsRootFolder and FullNameTooLong. StorageItemHandlerToken holds a reference on a handler's
 * StorageHandler from its construction until it is disposed.
 */
using System;
using System.Collections;
using System.IO;

using WelmeVio.Data.Utils.Storage;
using WelmeVio.Data.FileSystem;

using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Utils.Storage
{
  internal abstract class StorageItemHandler
  {
    // Private members
    private StorageHandler    m_handler;
    /// <summary>
    /// Left unassigned by the (handler, exists) constructor, so FullName, Item-based members and
    /// RequiresUpdate need a derived class to set it first.
    /// </summary>
    protected StorageItem     m_item;
    /// <summary>
    /// Flipped by Create and Delete, which each refuse to run when the flag already has the value
    /// they would set.
    /// </summary>
    private bool              m_exists;

    /// <summary>
    /// Keys are full names compared case-insensitively with the invariant culture, so "\a\X.txt"
    /// and "\a\x.TXT" map to the same entry and AddChild replaces one with the other.
    /// </summary>
    private SortedList        m_children = new SortedList( CaseInsensitiveComparer.DefaultInvariant );

    /// <summary>
    /// The duplicate-name fields persist across calls to GetNextUniqueFullName, and a zero
    /// m_duplicateIndex means they have not been initialised yet.
    /// </summary>
    private string            m_duplicatePath;
    private string            m_duplicateName;
    private string            m_duplicateExtension;
    private int               m_duplicateIndex;

    /// <summary>
    /// Allows a single write stream at a time; it is set once storage has opened the stream and
    /// cleared when that stream closes or preparing it fails.
    /// </summary>
    private bool              m_openForWriting;


    // Construction
    protected StorageItemHandler( StorageHandler handler, StorageItem item )
    {
      if ( handler == null )
        throw new ArgumentNullException( "handler");
      if ( item == null )
        throw new ArgumentNullException( "item");

      m_handler = handler;
      m_item    = item;
      // An item passed in at construction is treated as already existing.
      m_exists  = true;
    }


    // Construction
    protected StorageItemHandler( StorageHandler handler, bool exists )
    {
      if ( handler == null )
        throw new ArgumentNullException( "handler");

      m_handler = handler;
      m_exists  = exists;
    }
    
    // Public properties
    public bool Exists
    {
      get { return m_exists; }
    }

    public string FullName
    {
      get
      {
        return m_item.FullName;
      }
    }

    public StorageHandler Handler
    {
      get { return m_handler; }
    }

    public StorageItem Item
    {
      get { return m_item; }
    }

    public string Name
    {
      // The trailing separator is trimmed first so that a folder's own name is returned, e.g.
      // "\a\b\" gives "b" with '\' as separator.
      get { return Path.GetFileName( FullName.TrimEnd( Path.DirectorySeparatorChar ) ); }
    }

    public virtual string ParentFullName
    {
      get { return GetParentFullName( FullName ); }
    }

    public bool Persistent
    {
      // An item counts as persistent once its location has been assigned a Storage.
      get { return (this.Item.Location.Storage != null); }
    }

    public long StorageOffset
    {
      get { return m_item.Location.Offset; }
    }

    // Public methods
    public static string GetParentFullName( string fullName )
    {
      try
      {
        // The result always ends with exactly one separator. For example, "\a\b\c.txt" gives
        // "\a\b\", and the folder "\a\b\" gives "\a\".
        return Path.GetDirectoryName( fullName.TrimEnd( Path.DirectorySeparatorChar ) ).TrimEnd( Path.DirectorySeparatorChar ) + Path.DirectorySeparatorChar;
      }
      catch ( System.IO.PathTooLongException ex )
      {
        throw new FileSystemIOException( "The parent's full name is too long for item : " + fullName, null, ex );
      }
    }

    public void AddChild( StorageItemHandler child )
    {
      string key = child.FullName;

      // A replaced child that has stored data is only marked Discarded here and is not queued
      // through RequiresUpdate, before the new child takes its key.
      if ( m_children.Contains( key ) )
      {
        StorageItemHandler oldChild = m_children[ key ] as StorageItemHandler;
        if ( oldChild.Persistent )
          oldChild.Item.State = StorageItemState.Discarded;

        m_children.Remove( key );
      }

      m_children.Add( key, child );
    }

    public void GetChildItems( ArrayList childItems, bool onlyExisting )
    {
      // Appends to the caller's list without clearing it, in the list's case-insensitive key
      // order.
      foreach ( StorageItemHandler child in m_children.Values )
      {
        if ( ( !onlyExisting ) || ( child.Exists ) )
          childItems.Add( child );
      }
    }

    public void Create()
    {
      // Throws if the item already exists.
      if (this.Exists)
        throw new FileSystemInternalException("Trying to create an already existing item.");

      // The reference is held for the whole create and released in finally, whatever the outcome.
      this.Handler.AddReference();

      try
      {
        // Set the Exists property to true before calling OnCreated, because
        // derived classes may add StorageItemHandlerTokens to their children.
        // This is needed to not discard these children. For example, the
        // EmbeddedFileSystemItemHandler opens its underlying FileSystem in its
        // OnCreated method, thus creating children. StorageItemHandlerTokens
        // referencing these children would cause the FileSystemItems that
        // were created by the user (before the file was opened) to be
        // discarded.
        this.m_exists = true;

        this.OnCreated();
        this.RequiresUpdate();
      }
      catch
      {
        // Restores the non-existing state so that a failed create leaves the item as it was before
        // being rethrown.
        this.m_exists = false;
        throw;
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    public void Delete()
    {
      if(!this.Exists)
        throw new FileSystemInternalException("Trying to delete a non-existing item.");

      this.Handler.AddReference();

      try
      {
        // Set before OnDeleted runs, so RequiresUpdate sees a missing item and marks it Discarded
        // only if it has a storage.
        this.m_exists = false;

        this.OnDeleted();
        this.RequiresUpdate();
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    public void ForceFullName( string fullName )
    {
      // Changes only the item's name. Unlike RenameTo, it does not re-key the handler, the parent
      // or the children.
      this.Item.FullName = fullName;
    }

    public string GetNextUniqueFullName()
    {
      // On the first call, "\d\report.txt" is split into path "\d\", name "report" and pattern
      // "{{{0}}}.txt", and numbering starts at 2.
      if(this.m_duplicateIndex == 0)
      {
        int separatorIndex = this.FullName.LastIndexOf( Path.DirectorySeparatorChar );
        m_duplicatePath = this.FullName.Substring(0, separatorIndex + 1);
        m_duplicateName = Path.GetFileNameWithoutExtension( this.Name );
        // The doubled braces are escapes for string.Format, so index 2 yields "{2}.txt" and the
        // first candidate is "report{2}.txt".
        m_duplicateExtension = "{{{0}}}" + Path.GetExtension( this.Name );
        m_duplicateIndex = 2;
      }
      while(true)
      {
        // The index is post-incremented, so each pass of the outer loop tries the next number and
        // later calls continue from there.
        string separatorStr = string.Format( this.m_duplicateExtension, this.m_duplicateIndex++ );
        while(true)
        {
          string duplicateFileName = this.m_duplicateName + separatorStr;
          // If the name is taken, control breaks to the outer loop to try the next index.
          if(!this.Handler.NewFileNameUnique(m_duplicatePath + duplicateFileName))
            break;

          {
            // The name is unique; it is returned if it fits, otherwise the base name is shortened
            // by one character and the same index is retried.
            if(!this.FullNameTooLong(m_duplicatePath, duplicateFileName))
              return m_duplicatePath + duplicateFileName;

            // Once the base name is empty and the name is still too long, no shorter name is
            // possible.
            if(m_duplicateName.Length == 0)
              throw new FileSystemNotSupportedException( "Duplicate filename too long.", null);
          }
          // The shortened base name is kept in the field, so later indices and later calls start
          // from it.
          m_duplicateName = m_duplicateName.Substring(0, m_duplicateName.Length - 1);
        }
      }
    }

    public virtual Stream OpenRead( FileSystemEventsSession session, FileShare share )
    {
      if (!this.Exists)
        throw new FileSystemInternalException("Trying to open a non-existing item.");
      // Empty data returns Stream.Null without asking the storage for a stream.
      if ( this.Item.Location.DataSize == 0 )
        return Stream.Null;

      this.Handler.AddReference();

      try
      {
        // If the subclass hook throws, the storage stream is closed before rethrowing, so nothing
        // is left open.
        Stream baseStream = this.Item.Location.Storage.OpenRead( this.Item );
        try
        {
          return this.OnPreparingReadStream( baseStream );
        }
        catch
        {
          baseStream.Close();
          throw;
        }
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    public virtual Stream OpenWrite( FileSystemEventsSession session )
    {
      if (!this.Exists)
        throw new FileSystemInternalException("Trying to open a non-existing item.");
      // Only one write stream at a time; see m_openForWriting.
      if ( m_openForWriting )
        throw new FileSystemNotSupportedException( "Cannot open this file for writing more than once.", null);

      this.Handler.AddReference();

      // The item is marked for update before the stream is opened, so it stays marked even if
      // opening fails.
      this.RequiresUpdate();

      try
      {
        Stream baseStream = this.Item.Location.Storage.OpenWrite( this.Item );
        m_openForWriting = true;
        try
        {
          // The storage stream is wrapped in a TransientStream, then in the subclass hook, then in
          // a NotifyStream that also receives the storage stream. The closing handler reads
          // args.UserData as that stream and disposes it.
          Stream stream = new TransientStream( baseStream );
          stream = this.OnPreparingWriteStream( stream );
          NotifyStream notifyStream = new NotifyStream( stream, baseStream );
          notifyStream.WritingToStream += new WelmeVio.Data.Utils.Streams.WritingToStreamEventHandler( this.NotifyStream_WritingToStream );
          notifyStream.ClosingStream += new ClosingStreamEventHandler2( this.NotifyStream_ClosingWriteStream );
          return notifyStream;
        }
        catch
        {
          // If wrapping fails, the storage stream is closed and the flag is cleared so that a
          // later OpenWrite can succeed.
          baseStream.Close();
          m_openForWriting = false;
          throw;
        }
      }
      finally
      {
        this.Handler.ReleaseReference();
      }
    }

    public void RenameTo(string fullName)
    {
      // Uses an ordinal comparison, so a rename that changes only letter case still goes ahead.
      if(this.FullName != fullName)
      {
        this.Handler.AddReference();
        try
        {
          StorageItemHandler parent = this.Handler.GetItem(this.ParentFullName, false);
          this.RenameTo(parent, fullName);
        }
        finally
        {
          this.Handler.ReleaseReference();
        }
      }
    }

    public void ReplaceChildren(StorageItemHandler replaced)
    {
      // The clone is shallow: the list is copied, but the child handler objects are shared with
      // the replaced handler.
      this.m_children = replaced.m_children.Clone() as SortedList;
    }

    /// <summary>
    /// Re-keys an existing child under its new full name without touching the child itself.
    /// </summary>
    public void RenameChild(StorageItemHandler child, string currentFullName, string newFullName)
    {
      this.m_children.Remove( currentFullName );
      this.m_children.Add( newFullName, child );
    }

    protected void RenameTo(StorageItemHandler parent, string fullName)
    {
      string prevFullName = this.Item.FullName;
      try
      {
        this.Item.FullName = fullName;
        this.Handler.RenameItem( this, prevFullName, fullName );
        parent.RenameChild(this, prevFullName, fullName);
        // Iterates a copy, because each child's RenameTo calls RenameChild on this handler and
        // changes m_children during the loop.
        SortedList oldChildren = this.m_children.Clone() as SortedList;
        foreach(StorageItemHandler child in oldChildren.Values)
        {
          // New child names are built from the new folder name, which includes its trailing
          // separator. Renaming "\a\" to "\b\" turns child "\a\x\" into "\b\x\".
          string childNewFullName = fullName + child.Name;
          if(child.IsFolder)
            childNewFullName += Path.DirectorySeparatorChar;
          child.RenameTo(this, childNewFullName);
        }
        this.RequiresUpdate();
      }
      catch
      {
        // Only this item's FullName is restored; handler, parent and child renames already done
        // stay in place.
        this.Item.FullName = prevFullName;
        throw;
      }
    }

    protected virtual void OnCreated()
    {
    }

    protected virtual void OnDeleted()
    {
    }

    /// <summary>
    /// Default hook returns the storage stream unchanged.
    /// </summary>
    protected virtual Stream OnPreparingReadStream( Stream stream )
    {
      return stream;
    }

    /// <summary>
    /// Default hook returns the write stream unchanged.
    /// </summary>
    protected virtual Stream OnPreparingWriteStream( Stream stream )
    {
      return stream;
    }

    protected virtual void OnWritingToStream( NotifyStream stream, DataNotifyStreamArgs args )
    {
    }

    protected virtual void OnClosingWriteStream( NotifyStream stream, Stream storageStream )
    {
    }
    
    /// <summary>
    /// If the item exists, it is marked NeedUpdate and queued, falling back to the main storage
    /// when none is assigned yet. If it does not exist and has storage, it is marked Discarded and
    /// queued. If it does not exist and has no storage, nothing is done, since there is nothing
    /// stored to remove.
    /// </summary>
    protected virtual void RequiresUpdate()
    {
      Storage storage = this.Item.Location.Storage;

      if ( this.Exists )
      {
        this.Item.State = StorageItemState.NeedUpdate;
        if ( storage == null )
          storage = this.Handler.MainStorage;

        storage.RequiresUpdate( this.Item );
      }
      else if ( storage != null )
      {
        this.Item.State = StorageItemState.Discarded;
        storage.RequiresUpdate( this.Item );
      }
    }

    // Private methods
    private void NotifyStream_WritingToStream( object sender, DataNotifyStreamArgs args )
    {
      this.OnWritingToStream( sender as NotifyStream, args );
    }

    private void NotifyStream_ClosingWriteStream( object sender, NotifyStreamArgs args )
    {
      // Holds a handler reference while the subclass finishes the write.
      this.Handler.AddReference();

      try
      {
        // The using block disposes the storage stream even if OnClosingWriteStream throws.
        using ( Stream baseStream = args.UserData as Stream )
        {
          this.OnClosingWriteStream( sender as NotifyStream, baseStream );
        }
      }
      finally
      {
        // Cleared in finally, so a failing close hook still allows the file to be opened for
        // writing again.
        m_openForWriting = false;
        this.Handler.ReleaseReference();
      }
    }


    // Properties
    public abstract bool IsFolder
    {
      get;
    }

    public abstract bool IsRootFolder
    {
      get;
    }

    /// <summary>
    /// GetNextUniqueFullName uses this to decide when to shorten a candidate name.
    /// </summary>
    protected abstract bool FullNameTooLong( string path, string name );
  }

  internal class StorageItemHandlerToken : IDisposable
  {
    // Private members
    private StorageItemHandler m_itemHandler;
    private bool m_disposed;

    // Construction
    public StorageItemHandlerToken( StorageItemHandler itemHandler )
    {
      if ( itemHandler == null )
        throw new ArgumentNullException( "itemHandler" );

      m_itemHandler = itemHandler;
      // The reference taken here is released exactly once, by Dispose.
      m_itemHandler.Handler.AddReference();
    }


    // Public properties
    public StorageItemHandler ItemHandler
    {
      get
      {
        // Locks on the item handler instance, so tokens that share a handler serialise their
        // access to it.
        lock ( m_itemHandler )
        {
          if ( m_disposed )
            throw new ObjectDisposedException( "StorageItemHandlerToken" );

          return m_itemHandler;
        }
      }
    }

    // Public methods
    void IDisposable.Dispose()
    {
      lock ( m_itemHandler )
      {
        // Later Dispose calls do nothing, so the reference is not released twice.
        if ( !m_disposed )
        {
          m_disposed = true;
          m_itemHandler.Handler.ReleaseReference();
        }
      }
    }
  }
}
