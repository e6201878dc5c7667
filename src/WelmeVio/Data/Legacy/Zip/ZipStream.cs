/*
 * Wraps the stream of one disk of a zip archive so that reading and writing can continue across a
 * multi-disk set. It asks the ZipHandler to switch disks when a read hits the end of a disk, when
 * a write reaches the handler's SplitSize, or when the disk reports an IOException. The handler
 * owns the disk sequence: ChangeDisk closes or releases the current inner stream, calls the
 * handler to move to the new disk, then opens the new one. While reading, bytes from disks already
 * passed are kept in m_spanOffset so Position and Length stay archive-wide. While writing to a
 * non-seekable stream, m_position counts bytes itself, and Lock caps how many more bytes Read will
 * return.
 */
using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
/// <summary>
/// A stream for reading and writing arbitrary parts of a zip file, notifying the ZipHandler of
/// when streams are opened and closed.
/// </summary>
internal class ZipStream : Stream
{
  /// <summary>
  /// Read mode: wraps a caller-supplied stream, which must be readable and seekable; on Dispose it
  /// is handed back through ZipHandler.ReleaseStream rather than closed.
  /// </summary>
  public ZipStream( FileSystemEventsSession session, ZipHandler handler, Stream readStream )
  {
    if( handler == null )
    {
      throw new ArgumentNullException( "handler" );
    }

    if( readStream == null )
    {
      throw new ArgumentNullException( "readStream" );
    }

    if( readStream.CanRead == false )
      throw new ArgumentException( "The inner stream must be readable." );

    if( readStream.CanSeek == false )
      throw new ArgumentException( "The inner stream must be seekable." );

    m_innerStream = readStream;
    m_session = session;
    m_handler = handler;
  }

  /// <summary>
  /// Write mode: opens the handler's current zip file for writing, creating it first if absent;
  /// this stream owns the inner stream and closes it.
  /// </summary>
  public ZipStream( FileSystemEventsSession session, ZipHandler handler )
  {
    if( handler == null )
    {
      throw new ArgumentNullException( "handler" );
    }

    AbstractFile zipFile = handler.CurrentZipFile;

    if( zipFile.Exists == false )
    {
      zipFile.Create();
    }

    m_innerStream = zipFile.OpenWrite( true );
    m_session = session;
    m_handler = handler;
    m_writing = true;
    // A non-seekable target can't report its Position, so m_position starts counting from zero
    // here and InternalWrite advances it.
    if( m_innerStream.CanSeek == false )
      m_position = 0;
  }

  public override bool CanRead
  {
    get
    {
      CheckIfDisposed();
      return m_innerStream.CanRead;
    }
  }

  public override bool CanSeek
  {
    get
    {
      CheckIfDisposed();
      return m_innerStream.CanSeek;
    }
  }

  public override bool CanWrite
  {
    get
    {
      CheckIfDisposed();
      return m_innerStream.CanWrite;
    }
  }

  public override long Length
  {
    get
    {
      CheckIfDisposed();
      // Adds the bytes consumed on disks already read: for example, 1000 bytes read from disk 0
      // plus a 400-byte disk 1 gives 1400.
      return m_innerStream.Length + m_spanOffset;
    }
  }

  private long InnerPosition
  {
    get
    {
      CheckIfDisposed();
      // -1 means the inner stream's own Position is used; any other value is the self-counted
      // position of a non-seekable write.
      if( m_position == -1 )
        return m_innerStream.Position;
      else
        return m_position;
    }

    set
    {
      CheckIfDisposed();
      m_innerStream.Position = value;
    }
  }

  public override long Position
  {
    get
    {
      CheckIfDisposed();
      return InnerPosition + m_spanOffset;
    }

    set
    {
      CheckIfDisposed();
      // Once a read has crossed onto another disk, positions are archive-wide and can't be mapped
      // back to a single disk stream.
      if( m_spanOffset != 0 )
        throw new ZipIOException( "Cannot seek within a file when reading a spanned zip file." );

      InnerPosition = value;
    }
  }

  public Stream InnerStream
  {
    get
    {
      CheckIfDisposed();
      return m_innerStream;
    }
  }

  public bool AllowBreak
  {
    get
    {
      CheckIfDisposed();
      return m_allowBreak;
    }
    set
    {
      CheckIfDisposed();
      m_allowBreak = value;
    }
  }

  public override void Flush()
  {
    CheckIfDisposed();
    m_innerStream.Flush();
  }

  public override long Seek( long offset, SeekOrigin origin )
  {
    CheckIfDisposed();
    // Offsets go straight to the current disk's stream; m_spanOffset is not applied.
    return m_innerStream.Seek( offset, origin );
  }

  public override void SetLength( long value )
  {
    CheckIfDisposed();
    m_innerStream.SetLength( value );
  }

  public override int Read( byte[] buffer, int offset, int count )
  {
    CheckIfDisposed();

    // Under Lock, at most m_lockCount more bytes are returned across all calls; once it reaches
    // zero, Read reports end of stream without touching the inner stream.
    if( m_locked == true )
    {
      if( m_lockCount == 0 )
        return 0;

      if( count > m_lockCount )
        count = (int)m_lockCount;
    }

    int readSize = m_innerStream.Read( buffer, offset, count );

    // Runs at the end of this disk while more disks are expected. Only when the last disk number
    // is known (above zero and not UInt32.MaxValue) and this disk comes before it does Read move
    // to the next disk and retry the same request there. With LastDiskNumber 2 on disk 0, an
    // exhausted read moves to disk 1 and, if that is also empty, on to disk 2.
    if( ( readSize == 0 ) && ( count > 0 ) && ( m_handler.LastDiskNumber > 0 ) && ( m_handler.LastDiskNumber != UInt32.MaxValue ) && ( DiskNumber < m_handler.LastDiskNumber ) )
    {
      ChangeDisk( DiskNumber + 1, DiskRequiredReason.Reading );
      return Read( buffer, offset, count );
    }

    // Counted after the read, so bytes returned from a later disk by the retry are charged too.
    if( m_locked == true )
      m_lockCount -= readSize;

    return readSize;
  }

  public override void Write( byte[] buffer, int offset, int count )
  {
    CheckIfDisposed();
    // A positive SplitSize means each disk file is cut at that many bytes.
    bool allowSpanning = ( m_handler.SplitSize > 0L );

    if( allowSpanning )
    {
      // Starts a new disk when this one is exactly full, or when the block must stay whole and
      // would run past the limit.
      if( ( InnerPosition == m_handler.SplitSize ) || ( !m_allowBreak && ( InnerPosition + count ) > m_handler.SplitSize ) )
      {
        ChangeDisk( DiskNumber + 1, DiskRequiredReason.SplitSizeReached );
      }

      // If the block is still too long after any disk change, unbreakable data can't fit on one
      // disk at all. Otherwise the code fills this disk and writes the rest recursively. With
      // SplitSize 100, position 90 and 25 bytes, 10 bytes go here; the recursive call, now at 100,
      // changes disk and writes the remaining 15.
      if( ( InnerPosition + count ) > m_handler.SplitSize )
      {
        if( m_allowBreak == false )
        {
          throw new ZipIOException( "The split size is too small." );
        }

        int firstPartLength = (int)( m_handler.SplitSize - InnerPosition );

        InternalWrite( buffer, offset, firstPartLength );

        Write( buffer, offset + firstPartLength, count - firstPartLength );
        return;
      }
    }

    InternalWrite( buffer, offset, count );
  }

  /// <summary>
  /// Writes a block that must land whole on one disk; afterwards the break flag is set back to
  /// true, whatever it was before.
  /// </summary>
  public void WriteNoBreak( byte[] buffer, int offset, int count )
  {
    m_allowBreak = false;
    try
    {
      Write( buffer, offset, count );
    }
    finally
    {
      m_allowBreak = true;
    }
  }

  private void InternalWrite( byte[] buffer, int offset, int count )
  {
    bool mayHaveSpanned;
    // Saved so a failed partial write can be cut off before retrying on the next disk.
    long initialPosition = InnerPosition;
    do
    {
      mayHaveSpanned = false;
      try
      {
        // On IOException with spanning allowed, the current disk is cut back to where this write
        // started, the disk is changed and the whole buffer is written again on the new disk.
        m_innerStream.Write( buffer, offset, count );

        //if spanning is allowed, we need to flush for each write.
        if( m_handler.AllowSpanning == true )
          m_innerStream.Flush();
        // The tracked position advances only after the write, and the flush when spanning, have
        // succeeded.
        if( m_position != -1 )
          m_position += count;
      }
      catch( IOException )
      {
        //if spanning isn't allowed, rethrow
        if( m_handler.AllowSpanning == false )
          throw;

        // Non-seekable streams can't be truncated, so any partial data stays on them.
        if( m_innerStream.CanSeek )
          m_innerStream.SetLength( initialPosition );

        //if spanning is allowed, go ahead and write the data to the new disk
        ChangeDisk( DiskNumber + 1, DiskRequiredReason.DiskFull );
        mayHaveSpanned = true;

        //buffer should be unmodified on error, so we can just pretend nothing happened and
        //write as much data as we have room for.

        //since we have changed the initial position, we have to recalculate it again.
        initialPosition = InnerPosition;
      }
    }
    while( mayHaveSpanned == true );
  }

  /// <summary>
  /// Always the handler's current disk; the stream keeps no disk number of its own.
  /// </summary>
  internal uint DiskNumber
  {
    get
    {
      CheckIfDisposed();
      return m_handler.CurrentDiskNumber;
    }
  }

  /// <summary>
  /// Makes Read return only lockCount more bytes, counted across disk changes; it needs a known
  /// disk number, UInt32.MaxValue meaning unknown.
  /// </summary>
  internal void Lock( long lockCount )
  {
    if( lockCount < 0 )
      ThrowException.ThrowArgumentOutOfRangeException( "lockCount", lockCount, "The lock count cannot be less than zero." );

    if( DiskNumber == UInt32.MaxValue )
      throw new InvalidOperationException( "Cannot lock while current disk number is unknown." );

    m_locked = true;
    m_lockCount = lockCount;
  }

  /// <summary>
  /// Closes the current disk when writing or releases it when reading, lets the handler switch to
  /// diskNumber, then opens the new disk in the same mode.
  /// </summary>
  internal void ChangeDisk( uint diskNumber, DiskRequiredReason reason )
  {
    bool firstDisk = false;

    // If nothing has been written on this disk yet, it is deleted and its number reused: a change
    // requested from empty disk 3 to 4 asks the handler for disk 3 again.
    if( ( m_writing == true ) && ( InnerPosition == 0 ) )
      firstDisk = true;

    if( m_writing == true )
    {
      m_innerStream.Close();
    }
    else
    {
      // Records this disk's consumed bytes before releasing it, so archive-wide positions keep
      // counting.
      m_spanOffset += m_innerStream.Position;
      m_handler.ReleaseStream( m_session, m_innerStream );
    }

    m_innerStream = null;

    if( firstDisk == true )
    {
      m_handler.CurrentZipFile.Delete();
      diskNumber--;
    }

    m_handler.ChangeDisk( m_session as ZipEventsSession, diskNumber, reason );

    if( m_writing == true )
    {
      AbstractFile zipFile = m_handler.CurrentZipFile;
      if( zipFile.Exists == false )
      {
        zipFile.Create();
      }

      m_innerStream = zipFile.OpenWrite( m_session.Events, m_session.UserData, true );

      // A new disk starts at zero, so a self-counted position restarts too.
      if( m_position != -1 )
        m_position = 0;
    }
    else
    {
      // Reading continues on whatever stream the handler opens for the disk it now considers
      // current.
      m_innerStream = m_handler.RawOpenRead( m_session );
    }
  }

  public override void Close()
  {
    // Close and Dispose share one path; finalization is suppressed because cleanup has already
    // run.
    Dispose( true );
    GC.SuppressFinalize( this );
  }

  protected override void Dispose( bool disposing )
  {
    if( m_disposed == false )
    {
      // If disposing equals true, dispose all managed 
      // and unmanaged resources. 
      if( disposing == true )
      {
        // Dispose managed resources.
        if( m_innerStream != null )
        {
          // Write streams are owned here and closed; read streams go back to the handler that
          // supplied them.
          if( m_writing == true )
          {
            m_innerStream.Close();
          }
          else
          {
            m_handler.ReleaseStream( m_session, m_innerStream );
          }
        }
      }

      m_innerStream = null;

      // Note disposing has been done.
      m_disposed = true;

    }
  }

  /// <summary>
  /// Guards the public members once Close or Dispose has run.
  /// </summary>
  private void CheckIfDisposed()
  {
    if( m_disposed == true )
      throw new System.ObjectDisposedException( "TransientStream", "Cannot access a stream once it has been closed." );
  }

  private bool m_disposed;
  private FileSystemEventsSession m_session;
  private ZipHandler m_handler;
  private Stream m_innerStream;
  private bool m_writing;
  /// <summary>
  /// Sum of the positions reached on disks left behind while reading; a nonzero value means
  /// Position can no longer be set.
  /// </summary>
  private long m_spanOffset;
  private bool m_locked;
  /// <summary>
  /// Bytes Read may still return while m_locked is set.
  /// </summary>
  private long m_lockCount;
  /// <summary>
  /// False only inside WriteNoBreak, which forces each Write to stay on one disk.
  /// </summary>
  private bool m_allowBreak = true;
  /// <summary>
  /// Stays -1 unless the write constructor finds a non-seekable stream.
  /// </summary>
  private long m_position = -1;
}

} //WelmeVio.Data.Legacy.Zip
