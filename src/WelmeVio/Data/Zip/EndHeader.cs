using System;
using System.IO;
using System.Text;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// Describes the end of central directory file header of a zip archive.
  /// </summary>
  internal sealed class EndHeader
  {
    public EndHeader()
    {
    }

    /// <summary>
    /// Only the comment is copied. Disk numbers, counts and offsets go back to their defaults.
    /// </summary>
    public EndHeader( EndHeader original )
    {
      this.ZipComment = original.ZipComment;
    }

    public EndHeader( System.IO.BinaryReader reader )
    {
      this.ReadFromStream( reader );
    }

    #region Data members

    /// <summary>
    /// Starting at 0xFFFFFFFF makes Zip64Format report true until a disk number is set or read.
    /// </summary>
    private uint m_currentDiskNumber = 0xFFFFFFFF;
    // This disk number is 0 based
    private long m_currentOffset;
    private uint m_centralDiskNumber = 0;
    // This number is the one based number of the disk with the beginning of the central directory

    private ulong m_nbCentralOnCurrDisk = 0;
    private ulong m_nbCentralHeaders = 0;
    // Number of central directory entries in the whole archive

    private ulong m_centralDirSize = 0;
    // In ulong format to accomodate Zip64
    private long m_centralDirOffset = 0;
    // In ulong format to accomodate Zip64
    private ushort m_zipCommentLength = 0;
    private string m_zipComment = string.Empty;

    private const uint Zip64MaxValueFor32 = 0xFFFFFFFF;
    private const uint Zip64MaxValueFor16 = 0xFFFF;

    /// <summary>
    /// This property is only set if this is a zip64 format file
    /// </summary>
    private uint m_zip64EndHeaderDisk = 0;

    /// <summary>
    /// This property is only set if this is a zip64 format file
    /// </summary>
    private long m_zip64EndHeaderOffset = 0;


    #endregion

    #region Constants
    public const uint Zip64Signature = 0x06064b50;
    public const uint Zip64LocatorSignature = 0x07064b50;
    public const uint Signature = 0x06054b50;
    #endregion

    public uint DiskNumber
    {
      get { return this.m_currentDiskNumber; }
      set { this.m_currentDiskNumber = value; }
    }

    public long Offset
    {
      get { return this.m_currentOffset; }
      set { this.m_currentOffset = value; }
    }

    public uint CentralDiskNumber
    {
      get { return this.m_centralDiskNumber; }
      set { this.m_centralDiskNumber = value; }
    }

    public ulong CentralHeadersCurrentDisk
    {
      get { return this.m_nbCentralOnCurrDisk; }
      set { this.m_nbCentralOnCurrDisk = value; }
    }

    public ulong CentralHeadersTotal
    {
      get { return this.m_nbCentralHeaders; }
      set { this.m_nbCentralHeaders = value; }
    }

    public ulong CentralDirectorySize
    {
      get { return this.m_centralDirSize; }
      set { this.m_centralDirSize = value; }
    }

    public long CentralDirectoryOffset
    {
      get { return this.m_centralDirOffset; }
      set { this.m_centralDirOffset = value; }
    }

    public string ZipComment
    {
      get { return this.m_zipComment; }
      set
      {
        // The length is stored as a ushort, so 65535 is the largest value that fits. It counts the
        // Encoding.Default bytes that WriteToStream writes. A null value throws here.
        int byteCount = System.Text.Encoding.Default.GetByteCount( value );
        if( byteCount > 0xFFFF )
          throw new System.ArgumentException( "The zip comment can not exceed 65535 bytes." );
        this.m_zipCommentLength = (ushort)byteCount;
        this.m_zipComment = value;
      }
    }

    public bool Zip64Format
    {
      get
      {
        // Any field at or above the 16-bit or 32-bit cap switches to Zip64. For example, exactly
        // 65535 entries already counts, because 0xFFFF is the cap itself.
        return ( this.DiskNumber >= Zip64MaxValueFor16
              || this.CentralDiskNumber >= Zip64MaxValueFor16
              || this.CentralHeadersCurrentDisk >= Zip64MaxValueFor16
              || this.CentralHeadersTotal >= Zip64MaxValueFor16
              || this.CentralDirectorySize >= Zip64MaxValueFor32
              || this.CentralDirectoryOffset >= Zip64MaxValueFor32
                 );
      }
    }

    public uint Zip64EndHeaderDiskNumber
    {
      get { return this.m_zip64EndHeaderDisk; }
      set { this.m_zip64EndHeaderDisk = value; }
    }

    public long Zip64EndHeaderOffset
    {
      get { return this.m_zip64EndHeaderOffset; }
      set { this.m_zip64EndHeaderOffset = value; }
    }

    /// <summary>
    /// Reads the end of central directory file header of a zip archive from a BinaryReader.
    /// </summary>
    /// <param name="reader">The binary reader to read from.</param>
    public void ReadFromStream( System.IO.BinaryReader reader )
    {
      if( reader == null )
      {
        throw new ArgumentNullException( "reader" );
      }

      // The caller must already have consumed the 4-byte signature, so Offset is the position just
      // after it.
      this.m_currentOffset = reader.BaseStream.Position;
      this.m_currentDiskNumber = reader.ReadUInt16();
      this.m_centralDiskNumber = reader.ReadUInt16();
      this.m_nbCentralOnCurrDisk = reader.ReadUInt16();
      this.m_nbCentralHeaders = reader.ReadUInt16();
      this.m_centralDirSize = reader.ReadUInt32();
      this.m_centralDirOffset = reader.ReadUInt32();
      this.m_zipCommentLength = reader.ReadUInt16();

      if( this.m_zipCommentLength > 0 )
      {
        byte[] buffer = reader.ReadBytes( (int)( this.m_zipCommentLength ) );

        // BinaryReader.ReadBytes returns a shorter array at end of stream instead of throwing,
        // hence this length check.
        if( buffer.Length != this.m_zipCommentLength )
        {
          throw new System.IO.EndOfStreamException( "Unexpected end of stream while reading an ending header from a zip file." );
        }
        // The comment is decoded with Encoding.Default, the same encoding WriteToStream uses.
        this.m_zipComment = System.Text.Encoding.Default.GetString( buffer, 0, buffer.Length );
      }
    }// end ReadFromStream

    /// <summary>
    /// Reads the end of central directory ZIP64 file header of a ZIP64 zip archive from a BinaryReader.
    /// </summary>
    /// <param name="reader">The binary reader to read from.</param>
    public void ReadZip64EndHeader( System.IO.BinaryReader reader )
    {
      if( reader == null )
      {
        throw new ArgumentNullException( "reader" );
      }

      this.m_currentOffset = reader.BaseStream.Position;
      // The record size and the two version fields are read only to advance the reader and are
      // then discarded.
      ulong recordSize = reader.ReadUInt64();
      ushort versionMadeBy = reader.ReadUInt16();
      ushort versionNeededToExtract = reader.ReadUInt16();
      this.m_currentDiskNumber = reader.ReadUInt32();
      this.m_centralDiskNumber = reader.ReadUInt32();
      this.m_nbCentralOnCurrDisk = reader.ReadUInt64();
      this.m_nbCentralHeaders = reader.ReadUInt64();
      this.m_centralDirSize = reader.ReadUInt64();
      // The unsigned offset is cast to long, so values above long.MaxValue become negative.
      this.m_centralDirOffset = (long)reader.ReadUInt64();
    }// end ReadZip64EndHeader


    /// <summary>
    /// Reads the ZIP64 Ending Header locator from stream
    /// </summary>
    /// <param name="reader"></param>
    public void ReadZip64EndLocator( BinaryReader reader )
    {
      if( reader == null )
      {
        throw new ArgumentNullException( "reader" );
      }

      // The locator stores the total number of disks. It is turned into the zero-based number of
      // the last disk: for example, 3 disks gives DiskNumber 2.
      uint disks = reader.ReadUInt32();
      this.m_zip64EndHeaderDisk = disks;
      this.m_zip64EndHeaderOffset = (long)reader.ReadUInt64();
      this.m_currentDiskNumber = reader.ReadUInt32();
      // This guard keeps a count of 0 from wrapping to 0xFFFFFFFF.
      if( this.m_currentDiskNumber > 0 )
      {
        this.m_currentDiskNumber--;
      }
    } // end ReadZip64EndLocator


    public void WriteToStream( ZipStream stream )
    {
      if( stream == null )
      {
        throw new ArgumentNullException( "stream" );
      }

      System.IO.MemoryStream memStream = new MemoryStream();
      System.IO.BinaryWriter writer = new BinaryWriter( memStream );
      try
      {
        // Zip64: If we are in zip64 mode, write the locator
        if( this.Zip64Format )
        {
          // The zip64 record from WriteZip64EndHeader has to be written before this. The order on
          // disk is zip64 record, then locator, then this record.
          writer.Write( EndHeader.Zip64LocatorSignature );
          writer.Write( this.Zip64EndHeaderDiskNumber );
          writer.Write( (ulong)this.Zip64EndHeaderOffset );
          // This field is a count, hence the +1: zero-based disk 0 is written as 1.
          writer.Write( this.DiskNumber + (uint)1 ); // Total number of disks
        }

        writer.Write( EndHeader.Signature );
        writer.Write( ItemHeader.SafeUInt16( this.m_currentDiskNumber ) );
        writer.Write( ItemHeader.SafeUInt16( this.m_centralDiskNumber ) );
        writer.Write( ItemHeader.SafeUInt16( this.m_nbCentralOnCurrDisk ) );
        writer.Write( ItemHeader.SafeUInt16( this.m_nbCentralHeaders ) );
        writer.Write( ItemHeader.SafeUInt32( this.m_centralDirSize ) );
        writer.Write( ItemHeader.SafeUInt32( this.m_centralDirOffset ) );
        writer.Write( this.m_zipCommentLength );
        if( this.m_zipCommentLength > 0 )
        {
          writer.Write( System.Text.Encoding.Default.GetBytes( this.m_zipComment ) );
        }
      }
      finally
      {
        // Closing the writer flushes it into memStream. MemoryStream.ToArray still works after the
        // stream is closed.
        writer.Close();
      }

      byte[] data = memStream.ToArray();

      // The record is built in memory so it reaches the stream in a single WriteNoBreak call.
      stream.WriteNoBreak( data, 0, data.Length );
    }// end WriteToStream

    /// <summary>
    /// Writes Zip64 extended files to the ZipStream.
    /// </summary>
    /// <param name="stream"></param>
    public void WriteZip64EndHeader( ZipStream stream )
    {
      if( stream == null )
      {
        throw new ArgumentNullException( "stream" );
      }

      MemoryStream memStream = new MemoryStream();
      BinaryWriter writer = new BinaryWriter( memStream );
      try
      {
        writer.Write( EndHeader.Zip64Signature );

        // Size of the remaining record, excluding the signature and this field.
        writer.Write( (ulong)44 ); // == 8  bytes
        // 45 means version 4.5, the level that introduced zip64 records.
        writer.Write( (ushort)45 ); // == 2 bytes
        writer.Write( (ushort)45 ); // == 2 bytes
        writer.Write( this.DiskNumber );					// == 4 bytes.	the number of this disk
        writer.Write( this.CentralDiskNumber );				// == 4 bytes   the disk where central dir starts
        writer.Write( this.CentralHeadersCurrentDisk );		// == 8 bytes   Number of central directory entries in this disk. For 1-disk archives, these must be provided too.
        writer.Write( this.CentralHeadersTotal );			// == 8 bytes   Total number of central directory entries in this archive
        writer.Write( this.CentralDirectorySize );			// == 8 bytes   Total size in bytes of the whole central directory
        writer.Write( (ulong)this.CentralDirectoryOffset ); // == 8 bytes   Starting with which the central dir starts
      }
      finally
      {
        writer.Close();
      }

      byte[] data = memStream.ToArray();
      stream.WriteNoBreak( data, 0, data.Length );
    }// end WriteZip64EndHeader
  } // end class EndHeader
} // end namespace WelmeVio.Data.Zip
