/*
 * Describes an item's serialized form: a StorageKey giving its place in a storage, and a state.
 * The constructor that takes a storage attaches it and starts UpToDate. The parameterless one
 * leaves the item Unassigned with no storage. Subclasses must read and write the header, skip the
 * data and expose FullName. The footer and empty-data hooks default to zero bytes.
 */
using System;
using System.IO;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Utils.Storage
{
	internal abstract class StorageItem
	{
    // Private members
    private StorageKey m_location = new StorageKey();
    private StorageItemState m_state = StorageItemState.Unassigned;

    // Construction
    protected StorageItem( Storage storage )
    {
      if ( storage == null )
        throw new ArgumentNullException( "storage" );

      m_location.Storage = storage;
      m_state = StorageItemState.UpToDate;
    }

    protected StorageItem()
    {
    }

    // Public properties
    public virtual StorageKey Location
    {
      get { return m_location; }
    }

    public virtual StorageItemState State
    {
      get { return m_state; }
      set { m_state = value; }
    }

    // Public methods
    public virtual long ReadFooter( Stream source )
    {
      // Does nothing in base class
      return 0;
    }

    public virtual void WriteHeader( Stream dest, long size )
    {
      // Used for an update in place, where the header must be exactly its old size. Writing 60
      // bytes when 64 were expected throws.
      if ( this.WriteHeader( dest ) != size )
        throw new FileSystemInternalException("An update in place did not write the expected number of bytes.");
    }

    public virtual long WriteEmptyData( Stream dest )
    {
      // Does nothing in base class
      return 0;
    }

    public virtual void WriteFooter( Stream dest, long size )
    {
      // The same exact-size check as the sized WriteHeader, applied to the footer.
      if ( this.WriteFooter( dest ) != size )
        throw new FileSystemInternalException("An update in place did not write the expected number of bytes.");
    }

    public virtual long WriteFooter( Stream dest )
    {
      // Does nothing in base class
      return 0;
    }


    // Abstract methods
    public abstract long ReadHeader( Stream source );
    public abstract long SkipData( Stream source );

    public abstract long WriteHeader( Stream dest );


    // Abstract properties
    public abstract string FullName
    {
      get;
      set;
    }

    public abstract long CurrentHeaderSize { get; }

  }
}
