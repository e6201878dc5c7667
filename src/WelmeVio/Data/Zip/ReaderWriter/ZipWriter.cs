/*
 * Writes a Zip archive to a stream in one pass, one item at a time. For each item the caller calls
 * WriteItemLocalHeader and then WriteItemData; at the end it calls CloseZipFile or Dispose once.
 * Each header call first ends the previous item by writing a data descriptor with its CRC and
 * sizes. It then writes a local header with zero CRC and sizes and builds a chain of checksum,
 * compression and optional encryption streams over the output. The item infos collected along the
 * way are replayed at close into the central directory, followed by Zip64 records when limits are
 * exceeded and then the classic end record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Security.Cryptography;

using WelmeVio.Data.Compression;
using WelmeVio.Data.Utils.Dates;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Utils.Strings;

namespace WelmeVio.Data.Zip.ReaderWriter
{
  public class ZipWriter : IDisposable
  {
    /// <summary>
    /// Starts in WRITE_LOCAL_HEADER, so no item data is pending until the first
    /// WriteItemLocalHeader moves the state to WRITE_DATA; CloseZipFile writes a data descriptor
    /// only in WRITE_DATA.
    /// </summary>
    private ZipWriterState m_zipWriterState            = ZipWriterState.WRITE_LOCAL_HEADER;

    private Stream m_innerStream                       = null;
    private String m_decryptionPassword                = null;
    private long   m_uncompressedSize                  = 0;
    private long   m_compressedSize                    = 0;
    /// <summary>
    /// Inner stream position just after the current local header; WriteItemDataDescriptor subtracts
    /// it from the later position to get the compressed size, so every byte the stream chain
    /// emitted is counted.
    /// </summary>
    private long   m_streamPositionBeforeCompression   = 0;
    /// <summary>
    /// These defaults are replaced from each local header before they are used.
    /// </summary>
    private CompressionMethod m_compressionMethod      = CompressionMethod.Deflated64;
    private CompressionLevel  m_compressionLevel       = CompressionLevel.Normal;
    private EncryptionMethod  m_encryptionMethod       = EncryptionMethod.Compatible;

    private WelmeVio.Data.Compression.CompressedStream m_compressedStream       = null;
    private ChecksumStream               m_checksumStream            = null;
    /// <summary>
    /// Top of the per-item stream chain that WriteItemData writes into: the checksum stream, or the
    /// compressed stream for WinZipAes items. It is null before the first header and after each
    /// descriptor.
    /// </summary>
    private Stream m_zipWriterStream                   = null;

    /// <summary>
    /// One entry per item, in write order; CloseZipFile replays the entries into the central
    /// directory, so the list must stay intact until then.
    /// </summary>
    private List<ReaderWriterItemInfo>   m_itemInfoList                = new List<ReaderWriterItemInfo>();

    /// <summary>
    /// Set by WriteCentralHeader and read by the Zip64 and classic end records, so the central
    /// directory has to be written before either of them.
    /// </summary>
    private long   m_centralDirectoryOffset            = 0;
    private long   m_centralDirectorySize              = 0;

    private ZipItemLocalHeader  m_currentZipItemLocalHeader = null;
    private ReaderWriterItemInfo m_currentItemInfo          = null;

    /// <summary>
    /// Makes CloseZipFile, and so Dispose, do its work only once.
    /// </summary>
    private Boolean m_zipFileClosed                    = false;

    /// <summary>
    /// Raised after each WriteItemData call with the current item's header and that item's running
    /// uncompressed byte count.
    /// </summary>
    public event EventHandler<ZipWriterByteProgressionEventArgs> ByteProgression = null;

    /// <summary>
    /// Constructs a new instance of the ZipWriter class.
    /// </summary>
    /// <param name="innerStream">The stream where the created Zip file will be written to.</param>
    public ZipWriter(Stream innerStream)
    {
      if (innerStream == null)
      {
        throw new ArgumentNullException("Inner stream can't be null.");
      }

      // Non-seekable outputs are wrapped in PositionedStream because the writer reads Position for
      // local header offsets, compressed sizes and the central directory offset. The writer never
      // seeks back, since the sizes go in data descriptors.
      if (innerStream.CanSeek == false)
      {
        innerStream  = new PositionedStream(innerStream);
      }

      m_innerStream = innerStream;

      m_uncompressedSize       = 0;
      m_centralDirectorySize   = 0;

      m_zipWriterState         = ZipWriterState.WRITE_LOCAL_HEADER;
    }

    /// <summary>
    /// Writes the local header for the next item to be written to the Zip archive.
    /// </summary>
    /// <param name="zipItemLocalHeader">The local header for the next item to be written to the Zip archive.</param>
    public void WriteItemLocalHeader(ZipItemLocalHeader zipItemLocalHeader)
    {
      if (zipItemLocalHeader.IsFolder)
      {
        throw new ZipWriterException("ZipWriter does not support writing folder items.");
      }

      // An item still receiving data is ended here by writing its data descriptor, so callers do
      // not end items explicitly.
      if( m_zipWriterState == ZipWriterState.WRITE_DATA )
      {
        m_zipWriterState = ZipWriterState.WRITE_DATA_DESCRIPTOR;
        WriteItemDataDescriptor(m_currentItemInfo);
        m_zipWriterState = ZipWriterState.WRITE_LOCAL_HEADER;
      }

      // These fields drive InitializeZipWriter and GetExtraFieldsBytes for the new item; a null or
      // empty password means the item is not encrypted.
      m_compressionMethod = zipItemLocalHeader.CompressionMethod;
      m_compressionLevel  = zipItemLocalHeader.CompressionLevel;
      m_encryptionMethod  = zipItemLocalHeader.EncryptionMethod;
      m_decryptionPassword = zipItemLocalHeader.EncryptionPassword;

      // The previous item has already been ended above, so a header rejected here for an empty
      // name still closes the previous item.
      if (String.IsNullOrEmpty(zipItemLocalHeader.FileName))
      {
        throw new ArgumentNullException("FileName can't be null or empty.");
      }

      m_currentZipItemLocalHeader = zipItemLocalHeader;

      m_currentItemInfo = new ReaderWriterItemInfo(zipItemLocalHeader);
      m_compressedSize  = 0;
      m_uncompressedSize = 0;

      // All four level bits are cleared before one is chosen, so level flags copied from the
      // header cannot combine with the computed level.
      m_currentItemInfo.GeneralBitFlags &= ~(ZipGeneralBitFlags.MaxCompLevel |
                                             ZipGeneralBitFlags.NormalCompLevel |
                                             ZipGeneralBitFlags.LowCompLevel |
                                             ZipGeneralBitFlags.LowestCompLevel);

      // Do not set compression level if encrypted using WinZipAES or not compressed.
      if (m_currentItemInfo.Encrypted == false && m_encryptionMethod != EncryptionMethod.WinZipAes)
      {
        // Compression level
        if (m_compressionLevel == CompressionLevel.Highest)
        {
          // Max compression
          m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.MaxCompLevel;
        }
        else if (m_compressionLevel < CompressionLevel.Highest && m_compressionLevel >= CompressionLevel.Normal)
        {
          // Normal Compression
          m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.NormalCompLevel;
        }
        else if (m_compressionLevel < CompressionLevel.Normal && m_compressionLevel >= CompressionLevel.Fastest)
        {
          // Low Compression
          m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.LowCompLevel;
        }
        else if (m_compressionLevel > CompressionLevel.UltraFastest)
        {
          // Lowest compression
          m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.LowestCompLevel;
        }
      }

      // Always use a Descriptor header for now.
      m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.DescriptorHeader;

      // Encryption
      if (String.IsNullOrEmpty(m_decryptionPassword) == false)
      {
        // The Encrypted bit is set only when a password is present; InitializeZipWriter likewise
        // adds an encryption stream only in that case.
        m_currentItemInfo.GeneralBitFlags |= ZipGeneralBitFlags.Encrypted;
      }

      m_currentItemInfo.EncryptionMethod = m_encryptionMethod;
      // Strength is set to 256 for every item; GetAESExtraFieldsBytes turns it into the key size
      // id (256 - 64) / 64 = 3.
      m_currentItemInfo.EncryptionStrength = 256;

      // Maps the library's method to the Zip method id. Stored, and any method not listed, throws
      // here, after the previous item has been ended but before this item's header is written.
      switch (m_compressionMethod)
      {
        case CompressionMethod.BWT:
          m_currentItemInfo.CompressionMethod = ZipCompressionMethod.BWT;
          break;
        case CompressionMethod.BZip2:
          m_currentItemInfo.CompressionMethod = ZipCompressionMethod.BZip2;
          break;
        case CompressionMethod.Deflated:
          m_currentItemInfo.CompressionMethod = ZipCompressionMethod.Deflated;
          break;
        case CompressionMethod.PPMd:
          m_currentItemInfo.CompressionMethod = ZipCompressionMethod.PPMd;
          break;
        case CompressionMethod.Stored:
          throw new  ZipWriterException("Compression method Stored is not supported by " + this.GetType());
        default:
          throw new ZipWriterException("Compression method " + m_compressionMethod + " is not supported by " + this.GetType());
      }

      m_innerStream.Flush();
      // The stream is flushed so Position includes every earlier byte. This offset goes into the
      // central record and, when it is at or above UInt32.MaxValue, into that record's Zip64 extra
      // field.
      m_currentItemInfo.LocalHeaderOffset = m_innerStream.Position;

      // The local header carries a zero CRC and zero sizes because the DescriptorHeader bit defers
      // them to the data descriptor written after the data.
      byte[] localHeaderBytes = GetLocalHeaderBytes(m_currentItemInfo);
      m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);

      m_streamPositionBeforeCompression = m_innerStream.Position;

      // The chain is built after the header bytes are written, so whatever the encryption stream
      // writes is measured from m_streamPositionBeforeCompression and counted in the compressed
      // size.
      InitializeZipWriter(m_currentItemInfo);

      // Added now with zero sizes; WriteItemDataDescriptor later fills in this same object, which
      // is how the central directory sees the final values.
      m_itemInfoList.Add(m_currentItemInfo);

      m_zipWriterState = ZipWriterState.WRITE_DATA;
    }

    /// <summary>
    /// Writes compressed data to the current Zip archive item.
    /// </summary>
    /// <param name="buffer">The source buffer.</param>
    /// <param name="offset">The zero-based offset in buffer at which to begin writing.</param>
    /// <param name="count"> The maximum number of bytes to write.</param>
    public void WriteItemData(byte[] buffer, int offset, int count)
    {
      // Counts the uncompressed bytes passed in and is reset to zero for each new header. A prior
      // WriteItemLocalHeader is required, because the stream chain only exists after it.
      m_uncompressedSize += count;

      m_zipWriterStream.Write(buffer, offset, count);

      // Reports the running total for the item; for example, two 4096-byte writes report 4096 and
      // then 8192.
      OnByteProgression(m_uncompressedSize);
    }

    /// <summary>
    /// Ends the current entry, then writes the central directory, the Zip64 end record and locator
    /// if needed, and the classic end record. Calling it again does nothing.
    /// </summary>
    public void CloseZipFile()
    {
      if (m_zipFileClosed)
      {
        return;
      }

      // With no items written, the state is still WRITE_LOCAL_HEADER, and only the directory and
      // end records follow.
      if (m_zipWriterState == ZipWriterState.WRITE_DATA)
      {
        m_zipWriterState = ZipWriterState.WRITE_DATA_DESCRIPTOR;
        WriteItemDataDescriptor(m_currentItemInfo);
      }

      m_zipWriterState = ZipWriterState.WRITE_CENTRAL_DIRECTORY;

      WriteCentralHeader();

      // The Zip64 end record and the locator that points to it are added only when the classic
      // end record overflows.
      UInt64 zip64EndHeaderOffset = (UInt64)m_innerStream.Position;

      // Zip64 records are needed when the entry count exceeds 65535, the central directory length
      // (current position minus its offset) reaches UInt32.MaxValue, or the directory starts at or
      // beyond UInt32.MaxValue; for example, 70000 items trigger them. zip64EndHeaderOffset was
      // read just before, so it is where WriteZip64EndHeader writes and where the locator points.
      if( m_itemInfoList.Count > UInt16.MaxValue ||
          (UInt64)((Int64)zip64EndHeaderOffset - m_centralDirectoryOffset) >= UInt32.MaxValue ||
          m_centralDirectoryOffset >= UInt32.MaxValue)
      {
        WriteZip64EndHeader();
        WriteZip64EndHeaderLocator(zip64EndHeaderOffset);
      }

      // The classic end record is always written last, whether or not Zip64 records come before
      // it.
      WriteZipEndHeader();

      // Drops the stream chain and flushes m_innerStream without closing it, so the caller keeps
      // ownership of its stream.
      CloseInnerStreams();

      m_itemInfoList.Clear();

      m_zipFileClosed = true;
    }

    public void Dispose()
    {
      // Exceptions from closing are swallowed; the references, including the password, are cleared
      // either way.
      try
      {
        CloseZipFile();
      }
      catch(Exception)
      {
      }
      finally
      {
        m_itemInfoList = null;
        m_currentZipItemLocalHeader = null;
        m_currentItemInfo = null;
        m_decryptionPassword = null;
      }
    }

    //############################ INTERNAL METHODS ############################//

    internal void CloseInnerStreams()
    {
      // Each stream is disposed in its own try block so that a failure in one does not stop the
      // others; every field ends up null.
      try
      {
        if (m_compressedStream != null )
          m_compressedStream.Dispose();
      }
      catch(Exception)
      {
      }
      finally
      {
        m_compressedStream = null;
      }

      try
      {
        if (m_checksumStream != null )
          m_checksumStream.Dispose();
      }
      catch(Exception)
      {
      }
      finally
      {
        m_checksumStream = null;
      }

      try
      {
        if (m_zipWriterStream != null )
          m_zipWriterStream.Dispose();
      }
      catch (Exception)
      {
      }
      finally
      {
        m_zipWriterStream = null;

      }

      // m_innerStream is only flushed here and is never disposed.
      try
      {
        if(m_innerStream != null)
          m_innerStream.Flush();
      }
      catch(Exception)
      {
      }
      finally
      {
        m_innerStream = null;
      }
    }

    /// <summary>
    /// Builds the WinZipAes extra field: the header id, then a data size of 7 (version 2 bytes,
    /// vendor 2, key size 1, method 2), then the item's real compression method, which the header's
    /// method field replaces with 99.
    /// </summary>
    internal Byte[] GetAESExtraFieldsBytes(ReaderWriterItemInfo itemInfo)
    {
      Byte[] extraFields = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          binWriter.Write((UInt16)ZipHeaderId.WinZipAes);
          binWriter.Write((UInt16)7);
          binWriter.Write((UInt16)ZipAESVersion.VERSION_2);
          binWriter.Write((UInt16)ZipSignature.WinZipAesVendorID);

          // A strength of 128 gives (128 - 64) / 64 = 1, and 256 gives 3; the result must lie
          // between the 128-bit and 256-bit ids.
          Int32 keySizeId = (itemInfo.EncryptionStrength - 64) / 64;
          if (keySizeId < EncryptionStream.KEY_SIZE_128_ID || keySizeId > EncryptionStream.KEY_SIZE_256_ID)
          {
            throw new ZipWriterException("Unexpected encryption strength while writing AES extra header.");
          }

          binWriter.Write((Byte)keySizeId);
          binWriter.Write((UInt16)itemInfo.CompressionMethod);
        }
        catch (Exception exc)
        {
          // Any failure, including the range check above, is rethrown wrapped in a
          // ZipWriterException.
          throw new ZipWriterException("Error while writing AES extra fields.", exc);
        }
        finally
        {
          binWriter.Close();
        }

        extraFields = memoryStream.ToArray();
      }

      return extraFields;
    }

    /// <summary>
    /// Builds the Zip64 extra field holding only the values that overflow their classic fields;
    /// when forCentralHeader is false, the offset and disk are never included.
    /// </summary>
    internal Byte[] GetZip64ExtraFieldsBytes(ReaderWriterItemInfo itemInfo, Boolean forCentralHeader)
    {
      Byte[] ExtraFields = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          // A size of exactly UInt32.MaxValue also counts, because that value in a classic field
          // signals a Zip64 entry.
          Boolean uncompressedNeeds64 = itemInfo.UncompressedSize >= UInt32.MaxValue;
          Boolean compressedNeeds64 = itemInfo.CompressedSize >= UInt32.MaxValue;

          // We must force the ZIP64 headers to be present in some case
          // even though it means sparing some space (> 4G only)
          if (!forCentralHeader && (uncompressedNeeds64 != compressedNeeds64))
          {
            // In a local header both sizes go in together when only one overflows; for example, 5
            // GB uncompressed with 3 GB compressed gives 16 data bytes instead of 8.
            compressedNeeds64 = uncompressedNeeds64 = true;
          }

          Boolean needs64LocalHeaderOffset = forCentralHeader && itemInfo.LocalHeaderOffset >= UInt32.MaxValue;
          Boolean needs64LocalHeaderDisk = forCentralHeader && itemInfo.LocalHeaderDisk >= UInt16.MaxValue;

          // Calculate the total size of the ZIP64 extra information.
          Int32 totalSize = (uncompressedNeeds64 ? 8 : 0) + (compressedNeeds64 ? 8 : 0) +
                       (needs64LocalHeaderOffset ? 8 : 0) + (needs64LocalHeaderDisk ? 4 : 0);

          // If 0, we don't have to write anything.
          if (totalSize == 0)
          {
            // When nothing overflows, the result is an empty array and GetExtraFieldsBytes adds
            // nothing.
            return new byte[0];
          }

          // Write the ZIP64 extra information.
          binWriter.Write((UInt16)ZipHeaderId.Zip64);
          // The size counts only the data that follows, not this 4-byte id and length prefix; for
          // example, a central record whose two sizes and offset all overflow gets 8 + 8 + 8 = 24.
          binWriter.Write((UInt16)totalSize);

          // Values follow in a fixed order (uncompressed, compressed, offset, disk), and each is
          // present only if its flag is set.
          if (uncompressedNeeds64)
          {
            binWriter.Write((UInt64)itemInfo.UncompressedSize);
          }

          if (compressedNeeds64)
          {
            binWriter.Write((UInt64)itemInfo.CompressedSize);
          }

          if (needs64LocalHeaderOffset)
          {
            binWriter.Write((UInt64)itemInfo.LocalHeaderOffset);
          }

          if (needs64LocalHeaderDisk)
          {
            binWriter.Write(itemInfo.LocalHeaderDisk);
          }
        }
        catch(Exception exc)
        {
          throw new ZipWriterException("Error while writing AES extra fields.", exc);
        }
        finally
        {
          binWriter.Close();
        }
        ExtraFields = memoryStream.ToArray();
      }

      return ExtraFields;
    }

    /// <summary>
    /// Concatenates the AES field, when the item is WinZipAes-encrypted with a password, and the
    /// Zip64 field; either may be absent, and with both absent the result is an empty array.
    /// </summary>
    internal Byte[] GetExtraFieldsBytes(ReaderWriterItemInfo itemInfo, Boolean forCentralHeader)
    {
      Byte[] ExtraFields = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {

          if (itemInfo.Encrypted &&
              itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes &&
              !string.IsNullOrEmpty(m_decryptionPassword))
          {
            Byte[] aesExtraBytes = GetAESExtraFieldsBytes(itemInfo);
            if( aesExtraBytes.Length > 0 )
            {
              binWriter.Write(aesExtraBytes, 0, aesExtraBytes.Length);
            }
          }

          Byte[] zip64ExtraFieldsBytes = GetZip64ExtraFieldsBytes(itemInfo, forCentralHeader);
          if (zip64ExtraFieldsBytes.Length > 0)
          {
            binWriter.Write(zip64ExtraFieldsBytes, 0, zip64ExtraFieldsBytes.Length);
          }
        }
        finally
        {
          binWriter.Close();
        }

        ExtraFields = memoryStream.ToArray();
      }

      return ExtraFields;
    }

    internal Byte[] GetLocalHeaderBytes( ReaderWriterItemInfo itemInfo )
    {
      Byte[] localHeaderBytes = null;
      // The name goes through UnfixFilename and OEMEncoding both here and in WriteCentralHeader,
      // so the local and central records carry identical name bytes.
      String fileName = ReaderWriterUtils.UnfixFilename(itemInfo.FileName);

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          // VerZip64 is used as the version needed for every item and is also stored as the
          // version made by for the central record.
          ushort versionNeeded = (ushort)ZipVersionField.VerZip64;

          /* Local File Header Signature     4 bytes  (0x04034b50)*/
          binWriter.Write((UInt32)ZipSignature.LocalHeader);
          /* Version need to Extract         2 bytes */
          binWriter.Write(versionNeeded);
          /* G.P. Bit flag                   2 bytes */
          binWriter.Write((UInt16)itemInfo.GeneralBitFlags);

          itemInfo.VersionNeeded = (ZipVersionField)versionNeeded;
          itemInfo.VersionMadeBy = (ZipVersionField)versionNeeded;

          /* Compression method              2 bytes */
          if (itemInfo.Encrypted &&
              itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes)
          {
            // 99 marks WinZipAes; the real compression method is carried in the AES extra field.
            binWriter.Write((UInt16)99);
          }
          else
          {
            binWriter.Write((UInt16)itemInfo.CompressionMethod);
          }

          /* Last Modified file time         2 bytes
           * Last Modified file date         2 bytes */
          ushort modfileDate = 0;
          ushort modFileTime = 0;
          // Items are stamped with today's date at midnight. The value is saved on the item info,
          // and both the central record and Compatible encryption read it from there.
          DateTime modFileDateTime = DateTime.Today;

          Dates.ToDosDateTime(modFileDateTime, out modFileTime, out modfileDate);
          binWriter.Write(modfileDate);
          binWriter.Write(modFileTime);

          itemInfo.LastModifiedDateTime = modFileDateTime;

          /* CRC - 32 field                  4 bytes */
          /* Compressed Size                 4 bytes */
          /* Uncompressed Size               4 bytes */
          binWriter.Write((UInt32)0);
          // The CRC and both sizes are zero both here and in the item info;
          // WriteItemDataDescriptor supplies the real values later.
          itemInfo.Crc32 = 0;

          binWriter.Write((UInt32)0);
          binWriter.Write((UInt32)0);

          itemInfo.CompressedSize = 0;
          itemInfo.UncompressedSize = 0;

          Byte[] bFileName = WelmeVio.Data.Utils.Strings.Encoding.OEMEncoding.GetBytes(fileName);
          // Called with forCentralHeader false after the sizes were zeroed, so no Zip64 field
          // appears in the local header; only the AES field can.
          Byte[] bExtraFields = GetExtraFieldsBytes(itemInfo, false);

          /* File Name Length                2 bytes */
          binWriter.Write((UInt16)bFileName.Length);
          /* Extra Field Length              2 bytes  */
          binWriter.Write((UInt16)bExtraFields.Length);

          if(bFileName.Length > 0)
            binWriter.Write(bFileName);

          if (bExtraFields.Length > 0)
          {
            binWriter.Write(bExtraFields,0, bExtraFields.Length);
          }
        }
        catch (Exception exc)
        {
          throw new ZipWriterException("Error while writing LocalHeader.",exc);
        }
        finally
        {
          binWriter.Close();
        }

        localHeaderBytes = memoryStream.ToArray();
      }

      return localHeaderBytes;
    }

    /// <summary>
    /// Builds the per-item write chain over m_innerStream: the checksum stream, then the compressed
    /// stream, then an encryption stream when a password is set.
    /// </summary>
    internal void InitializeZipWriter(ReaderWriterItemInfo itemInfo)
    {
      Stream encryptionStream = null;

      if (String.IsNullOrEmpty(m_decryptionPassword) == false)
      {
        switch(itemInfo.EncryptionMethod)
        {
          case EncryptionMethod.Compatible:
            UInt16 modfileDate = 0;
            UInt16 modFileTime = 0;
            
            // Compatible encryption receives a value derived from the item's stored modification
            // date and time.
            Dates.ToDosDateTime(itemInfo.LastModifiedDateTime, out modfileDate, out modFileTime);
            encryptionStream = new ZCryptStream(m_innerStream, m_decryptionPassword, (long)modFileTime, true);
            ((ZCryptStream)encryptionStream).Transient = true;
            break;
          case EncryptionMethod.WinZipAes:
            // Encryption streams are marked transient or wrap a TransientStream because
            // m_innerStream must keep taking writes after this chain is disposed in
            // WriteItemDataDescriptor.
            encryptionStream = new TransientStream(m_innerStream);
            encryptionStream = new AesEncryptionStream(encryptionStream, m_decryptionPassword, itemInfo.EncryptionStrength,true);
            break;
          default:
            throw new ZipWriterException("Unsupported encryption method: "+ itemInfo.EncryptionMethod);
        }
      }
      else
      {
        encryptionStream = m_innerStream;
      }

      // Without a password, the compressed stream writes straight into m_innerStream.
      m_compressedStream = new WelmeVio.Data.Compression.CompressedStream(encryptionStream, m_compressionMethod, m_compressionLevel);

      // WinZipAes items skip the checksum stream, so their descriptor and central records store a
      // CRC of 0. Other items get a CRC-32 over the uncompressed bytes passed to WriteItemData.
      if (itemInfo.Encrypted && itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes)
      {
        // WinZipAES does not need a checksum stream.
        m_zipWriterStream = m_compressedStream;
        m_compressedStream.Transient = false;
      }
      else
      {
        m_compressedStream.Transient = true;
        m_checksumStream = new ChecksumStream(m_compressedStream, ChecksumType.CRC32);

        m_zipWriterStream = m_checksumStream;
      }
    }

    /// <summary>
    /// Ends the current item. Disposing the chain first pushes out the remaining compressed and
    /// encrypted bytes, and only then is the position difference taken as the compressed size.
    /// </summary>
    internal void WriteItemDataDescriptor(ReaderWriterItemInfo itemInfo)
    {
      m_zipWriterStream.Dispose();
      m_zipWriterStream = null;

      // For example, data that starts at offset 1000 and ends at 1500 gives a compressed size of
      // 500.
      m_compressedSize = m_innerStream.Position - m_streamPositionBeforeCompression;

      itemInfo.CompressedSize     = m_compressedSize;
      itemInfo.UncompressedSize   = m_uncompressedSize;

      m_zipWriterState = ZipWriterState.WRITE_DATA_DESCRIPTOR;

      Byte[] localHeaderBytes = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          /* Descriptor Signature  4 bytes (0x08074b50))*/
          binWriter.Write((UInt32)ZipSignature.DataDescriptor);
          /* CRC - 32 field        4 bytes */
          if(itemInfo.Encrypted && 
             itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes)
          {
            binWriter.Write((UInt32)0);
            itemInfo.Crc32 = 0;
          }
          else
          {
            binWriter.Write(m_checksumStream.Checksum);
            itemInfo.Crc32 = (UInt32)m_checksumStream.Checksum;
          }

          // The sizes switch to 8 bytes each when either one overflows, which makes the descriptor
          // 24 bytes instead of 16; both values also go into the central record.
          if (m_compressedSize >= UInt32.MaxValue ||
              m_uncompressedSize >= UInt32.MaxValue)
          {
            binWriter.Write((UInt64)m_compressedSize);
            binWriter.Write((UInt64)m_uncompressedSize);
          }
          else
          {
            binWriter.Write((UInt32)m_compressedSize);
            binWriter.Write((UInt32)m_uncompressedSize);
          }
        }
        finally
        {
          binWriter.Close();
        }

        localHeaderBytes = memoryStream.ToArray();
      }

      // The descriptor follows the compressed data directly in the output.
      m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);
    }

    internal void WriteCentralHeader()
    {
      // The directory starts where the last descriptor ended; its size is summed record by record
      // below.
      m_centralDirectoryOffset = m_innerStream.Position;
      m_centralDirectorySize = 0;

      foreach (ReaderWriterItemInfo itemInfo in m_itemInfoList)
      {
        /* Central File Header Signature   4 bytes  (0x02014b50)*/
        /* Version made by                 2 bytes */
        /* Version need to Extract         2 bytes */
        /* G.P. Bit flag                   2 bytes */
        /* Compression method              2 bytes */
        /* Last Mod file time              2 bytes */
        /* Last Mod file date              2 bytes */
        /* CRC - 32 field                  4 bytes */
        /* Compressed Size                 4 bytes (0xFFFFFFFF) */
        /* Uncompressed Size               4 bytes (0xFFFFFFFF) */
        /* File Name Length                2 bytes (0xFFFF) */
        /* Extra Field Length              2 bytes (0xFFFF)  */
        /* File Comment Length             2 bytes (0xFFFF) */
        /* Disk Number Start               2 bytes (0xFFFF)                  */
        /* Internal file attribs           2 bytes */
        /* External file attribs           4 bytes */
        /* Relative Offset of local Header 4 bytes (0xFFFFFFFF) */

        String fileName = ReaderWriterUtils.UnfixFilename(itemInfo.FileName);

        Byte[] bFileName = WelmeVio.Data.Utils.Strings.Encoding.OEMEncoding.GetBytes(fileName);
        Byte[] bExtraFields = GetExtraFieldsBytes(itemInfo, true);

        // The comment uses the system default encoding, unlike the OEM-encoded file name.
        Byte[] bComment = System.Text.Encoding.Default.GetBytes(itemInfo.FileComment);

        Byte[] localHeaderBytes = null;

        using (MemoryStream memoryStream = new MemoryStream())
        {
          BinaryWriter binWriter = new BinaryWriter(memoryStream);
        
          try
          {
            ushort modfileDate = 0;
            ushort modFileTime = 0;

            binWriter.Write((UInt32)ZipSignature.CentralHeader);

            binWriter.Write((UInt16)itemInfo.VersionMadeBy);
            binWriter.Write((UInt16)itemInfo.VersionNeeded);
            binWriter.Write((UInt16)itemInfo.GeneralBitFlags);
            if(itemInfo.Encrypted &&
                itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes)
            {
              binWriter.Write((UInt16)99);
            }
            else
            {
              binWriter.Write((UInt16)itemInfo.CompressionMethod);
            }
            
            // Reuses the modification date that GetLocalHeaderBytes stored on the item info.
            Dates.ToDosDateTime(itemInfo.LastModifiedDateTime, out modFileTime, out modfileDate);
            binWriter.Write(modfileDate);
            binWriter.Write(modFileTime);

            // The CRC comes from WriteItemDataDescriptor, so every item must have been ended
            // before this loop runs.
            binWriter.Write(itemInfo.Crc32);

            // Values that overflow these fields are also written to the Zip64 extra field built
            // above with forCentralHeader true.
            binWriter.Write(ReaderWriterUtils.SafeUInt32(itemInfo.CompressedSize));
            binWriter.Write(ReaderWriterUtils.SafeUInt32(itemInfo.UncompressedSize));

            binWriter.Write((UInt16)bFileName.Length);
            binWriter.Write((UInt16)bExtraFields.Length);
            binWriter.Write((UInt16)bComment.Length);
            binWriter.Write(ReaderWriterUtils.SafeUInt16(itemInfo.LocalHeaderDisk));
            binWriter.Write((UInt16)itemInfo.InternalFileAttribs);
            binWriter.Write((UInt32)itemInfo.ExternalFileAttribs);
            binWriter.Write(ReaderWriterUtils.SafeUInt32(itemInfo.LocalHeaderOffset));
            
            if (bFileName.Length > 0)
              binWriter.Write(bFileName);

            if (bExtraFields.Length > 0)
            {
              binWriter.Write(bExtraFields);
            }

            if (bComment.Length > 0)
            {
              binWriter.Write(bComment);
            }
          }
          catch (Exception exc)
          {
            throw new ZipWriterException("Error while writing central header.", exc);
          }
          finally
          {
            binWriter.Close();
          }

          localHeaderBytes = memoryStream.ToArray();
        }

        m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);
        // The summed lengths give the central directory size written in both end records.
        m_centralDirectorySize += localHeaderBytes.Length;
      }
    }

    /// <summary>
    /// Writes the Zip64 locator: disk 0, the absolute offset of the Zip64 end record, and a total
    /// of 1 disk. It directly follows that record in the output.
    /// </summary>
    internal void WriteZip64EndHeaderLocator(UInt64 zip64EndHeaderOffset)
    {
      Byte[] localHeaderBytes = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          /* Zip64 End of Central Directory locator Signature                       4 bytes  (0x07064b50)      */
          /* Number of the disk with the start of the Zip64 End of Central Directory 4 bytes                    */
          /* Relative offset of the Zip64 End of Central Directory record           8 bytes                     */
          /* Total number of disks                                                  4 bytes                     */

          binWriter.Write((UInt32)ZipSignature.Zip64EndHeaderLocator);
          binWriter.Write((UInt32)0);

          binWriter.Write(zip64EndHeaderOffset); //PHYSICAL OFFSET;                      
          binWriter.Write((UInt32)1);

        }
        finally
        {
          binWriter.Close();
        }

        localHeaderBytes = memoryStream.ToArray();
      }

      m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);
    }

    /// <summary>
    /// Writes the Zip64 end record with 64-bit entry counts, directory size and offset. Its size
    /// field of 44 counts the bytes after the 12-byte signature and size prefix: 2 + 2 + 4 + 4 + 8
    /// + 8 + 8 + 8 = 44.
    /// </summary>
    internal UInt64 WriteZip64EndHeader()
    {
      /* Zip64 end of central directory record

              zip64 end of central dir 
              signature                       4 bytes  (0x06064b50)
              size of zip64 end of central
              directory record                8 bytes
              version made by                 2 bytes
              version needed to extract       2 bytes
              number of this disk             4 bytes
              number of the disk with the
              start of the central directory  4 bytes
              total number of entries in the
              central directory on this disk  8 bytes
              total number of entries in the
              central directory               8 bytes
              size of the central directory   8 bytes
              offset of start of central
              directory with respect to
              the starting disk number        8 bytes
              zip64 extensible data sector    (variable size)
       */

      Byte[] localHeaderBytes = null;
      UInt64 Zip64EndHeaderPosition = 0;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          // Position is read before writing, so the return value is this record's start offset,
          // which is the same offset CloseZipFile passes to the locator.
          Zip64EndHeaderPosition = (UInt64)m_innerStream.Position;

          binWriter.Write((UInt32)ZipSignature.Zip64EndHeader);                       
          binWriter.Write((UInt64)44);  // 44 bytes without extended data structures/information (min size)
          binWriter.Write((ushort)ZipVersionField.VerZip64);
          binWriter.Write((ushort)ZipVersionField.VerZip64);
          binWriter.Write((UInt32)0);        // NumberOfThisDisk
          binWriter.Write((UInt32)0);        // NumberOfTheDiskWithTheStartOfTheCentralDirectory
          binWriter.Write((UInt64)m_itemInfoList.Count);      // NumberOfCentralDirectoryEntriesOnThisDisk
          binWriter.Write((UInt64)m_itemInfoList.Count);      // NumberOfCentralDirectEntries
          binWriter.Write((UInt64)m_centralDirectorySize);    // Size of Central Directory in bytes
          binWriter.Write((UInt64)m_centralDirectoryOffset);  // Offset of Central Directory 
        }
        finally
        {
          binWriter.Close();
        }

        localHeaderBytes = memoryStream.ToArray();
      }

      m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);

      return Zip64EndHeaderPosition;
    }

    /// <summary>
    /// Classic end record: disk numbers 0, entry counts as 16-bit values, directory size and offset
    /// through SafeUInt32, and a comment length of zero.
    /// </summary>
    internal void WriteZipEndHeader()
    {
      Byte[] localHeaderBytes = null;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        BinaryWriter binWriter = new BinaryWriter(memoryStream);

        try
        {
          binWriter.Write((UInt32)ZipSignature.EndHeader);           
          binWriter.Write((UInt16)0);                                    //NumberOfTheDisk

          binWriter.Write((UInt16)0);                                    //NumberOfTheDiskWithTheStartOfTheCentralDirectory

          binWriter.Write((UInt16)m_itemInfoList.Count);       //NumberOfCentralDirectoryEntriesOnThisDisk
          binWriter.Write((UInt16)m_itemInfoList.Count);       //NumberOfCentralDirectEntries
          binWriter.Write(ReaderWriterUtils.SafeUInt32(m_centralDirectorySize));   //Size of Central Directory in bytes
          binWriter.Write(ReaderWriterUtils.SafeUInt32(m_centralDirectoryOffset)); //Offset of Central Directory
          binWriter.Write((UInt16)0);
        }
        finally
        {
          binWriter.Close();
        }

        localHeaderBytes = memoryStream.ToArray();
      }

      m_innerStream.Write(localHeaderBytes, 0, localHeaderBytes.Length);

      // Clears the current item so nothing refers to it after the archive ends.
      m_currentItemInfo = null;
    }

    /// <summary>
    /// Skips building event args when there are no subscribers; the args carry the current header
    /// and the item's running total.
    /// </summary>
    internal void OnByteProgression(Int64 totalProcessed)
    {
      if (ByteProgression == null)
        return;

      ZipWriterByteProgressionEventArgs args = new ZipWriterByteProgressionEventArgs(m_currentZipItemLocalHeader, totalProcessed);
      ByteProgression(this, args);
      args = null;
    }
  }
}
