using System;
using System.Security.Cryptography;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Encryption;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// Wraps the inner stream in one direction only. When writing it emits the salt, the 2-byte
  /// password verifier and the encrypted data, then writes a 10-byte authentication code on
  /// dispose. When reading it consumes the same layout and checks both the verifier and the code.
  /// </summary>
  internal class AesEncryptionStream : System.IO.Stream
  {
    #region Discover.NET Members {Stream}

    #region Constructors

    /// <summary>
    /// strength is the AES key size in bits. A bad strength is rejected before anything is read
    /// from or written to innerStream.
    /// </summary>
    public AesEncryptionStream( System.IO.Stream innerStream, string password, int strength, bool writing )
    {
      if( innerStream == null )
      {
        throw new ArgumentException( "innerStream" );
      }

      if( writing && !innerStream.CanWrite )
      {
        throw new ArgumentException( "The inner stream must be writable.", "innerStream" );
      }

      if( !writing && !innerStream.CanRead )
      {
        throw new ArgumentException( "The inner stream must be readable.", "innerStream" );
      }

      if( password == null )
      {
        throw new ArgumentNullException( "password" );
      }

      if( password.Length == 0 )
      {
        throw new ArgumentException( "The password cannot be empty.", "password" );
      }

      switch( strength )
      {
      case 128:
      case 192:
      case 256:
        m_innerStream = innerStream;
        // For example, 128 gives 8 bytes of salt, 192 gives 12 and 256 gives 16.
        byte[] salt = new byte[ strength / 16 ]; // Salt length is (0.5 * keyStrength) / 8 bytes

        if( writing )
        {
          // We are writing; generate random data for the salt and write it to the stream.
          System.Security.Cryptography.RNGCryptoServiceProvider rndGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();
          rndGenerator.GetBytes( salt );
          innerStream.Write( salt, 0, salt.Length );
        }
        else
        {
          // We are reading, read the salt from the stream.
          for( int totalRead = 0; totalRead < salt.Length; )
          {
            // Read may return fewer bytes than requested, so keep reading until the salt is full.
            int read = innerStream.Read( salt, totalRead, salt.Length - totalRead );

            if( read == 0 )
            {
              throw new System.IO.IOException( "Unexpected end of stream while reading encrypted stream." );
            }

            totalRead += read;
          }
        }

        // Both directions derive from the same password and salt, so reader and writer end up with
        // identical keys.
        DeriveBytesRfc2898 derivedKey = new DeriveBytesRfc2898( password, salt );
        int keySizeBytes = strength / 8; // Key length is keyStrength/8 bytes.

        // Derive the encryption AES key, the HMAC key and the verifier key.
        byte[] encryptionKey = derivedKey.GetBytes( keySizeBytes ); // Encryption key
        // The keys must be drawn in this order: encryption key, then HMAC key, then verifier. For
        // 128 bits that is 16 + 16 + 2 = 34 bytes. Any other order gives every key a different
        // value.
        byte[] hmacKey = derivedKey.GetBytes( keySizeBytes ); // HMAC authentication key
        byte[] verifierKey = derivedKey.GetBytes( 2 ); // Password verification key

        if( writing )
        {
          // The verifier sits right after the salt and before any encrypted data.
          innerStream.Write( verifierKey, 0, verifierKey.Length );
        }
        else
        {
          byte[] testVerifierKey = new byte[ 2 ];
          int count = innerStream.Read( testVerifierKey, 0, 2 );
          if( count == 1 ) // If we only read one too
            count = innerStream.Read( testVerifierKey, 1, 1 );
          if( count == 0 ) // If we didn't read at all, throws an error (end of file)
          {
            throw new System.IO.IOException( "Unexpected end of stream while reading encrypted stream." );
          }

          // A verifier mismatch is reported as a wrong password, not as corrupt data.
          if( verifierKey[ 0 ] != testVerifierKey[ 0 ] || verifierKey[ 1 ] != testVerifierKey[ 1 ] )
          {
            throw new InvalidDecryptionPasswordException( "The provided password does not match the verifier key." );
          }
        }

        // The authentication code length is 10 bytes.

        // The rijndael helper class will take care of issuing the CTR value properly.
        m_rijndael = new RijndaelCtrMode( encryptionKey, 16 );

        m_hmacSha1 = new System.Security.Cryptography.HMACSHA1( hmacKey );

        // Set up the footer stream, if we are reading.
        if( !writing )
        {
          // The last 10 bytes of the inner stream are held back as a footer. Dispose fetches them
          // with GetFooter to compare against the computed HMAC.
          m_footerStream = new HeaderFooterStream( m_innerStream );
          m_footerStream.ReservedFooter = AuthenticationCodeLength;
        }
        return;

      default:
        throw new ArgumentException( "The strength must be 128, 192 or 256.", "strength" );
      }
    }//end AesEncryptionStream constructor

    #endregion

    #region Properties

    public override bool CanRead
    {
      get
      {
        // The direction is fixed at construction. A footer stream exists only when reading, so its
        // presence decides CanRead and CanWrite.
        return m_footerStream != null;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return m_footerStream == null;
      }
    }

    public override long Length
    {
      get
      {
        throw new System.NotSupportedException( "Cannot return the length of an AesEncryptionStream." );
      }
    }

    public override long Position
    {
      get
      {
        throw new System.NotSupportedException( "Cannot return the position of an AesEncryptionStream." );
      }
      set
      {
        throw new System.NotSupportedException( "Cannot seek in an AesEncryptionStream." );
      }
    }

    #endregion

    #region Methods

    #region Methods: Public

    public override void Flush()
    {
      if( m_footerStream == null )
      {
        m_innerStream.Flush();
      }
      else
      {
        m_footerStream.Flush();
      }
    }

    public override int Read( byte[] buffer, int offset, int count )
    {
      if( m_footerStream == null )
      {
        throw new System.NotSupportedException( "Cannot read from this stream. It is open for writing." );
      }

      int read = m_footerStream.Read( buffer, offset, count );

      if( read > 0 )
      {
        // The HMAC covers ciphertext, so it must see the bytes before they are decrypted in place.
        // In CTR mode the same Encrypt call also decrypts.
        m_hmacSha1.TransformBlock( buffer, offset, read, buffer, offset );
        m_rijndael.Encrypt( buffer, offset, read );
      }

      return read;
    }

    public override long Seek( long offset, System.IO.SeekOrigin origin )
    {
      throw new System.NotSupportedException( "Cannot seek in an AesEncryptionStream." );
    }

    public override void SetLength( long value )
    {
      throw new System.NotSupportedException( "Cannot set the length of an AesEncryptionStream." );
    }

    public override void Write( byte[] buffer, int offset, int count )
    {
      if( m_footerStream != null )
      {
        throw new System.NotSupportedException( "Cannot write in this stream. It is open for reading." );
      }

      if( buffer == null )
      {
        throw new System.ArgumentNullException( "buffer" );
      }

      if( offset < 0 )
      {
        ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset cannot be less than zero." );
      }

      if( count < 0 )
      {
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count cannot be less than zero." );
      }

      if( count > buffer.Length - offset )
      {
        ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count exceeds the buffer's remaining length after offset." );
      }

      if( count > 0 )
      {
        // Encrypt first and then hash, so the HMAC covers ciphertext here too. The caller's buffer
        // is overwritten with ciphertext.
        m_rijndael.Encrypt( buffer, offset, count );
        m_hmacSha1.TransformBlock( buffer, offset, count, buffer, offset );
      }
      m_innerStream.Write( buffer, offset, count );
    }//end Write

    #endregion Methods: Public

    #region Methods: Protected

    ~AesEncryptionStream()
    {
      Dispose( false );
    }


    /// <summary>
    /// Releases the unmanaged resources used by the Discover.NET Stream and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose( bool disposing )
    {
      // The authentication code is written or verified only when disposing is true, so the
      // finalizer path skips it.
      if( !m_disposed )
      {
        if( disposing )
        {
          if( m_footerStream == null )
          {
            // We are writing, so write the AuthenticationCode
            m_hmacSha1.TransformFinalBlock( new byte[ 0 ], 0, 0 );
            // HMAC-SHA1 yields 20 bytes, and only the first 10 are stored.
            byte[] hash = m_hmacSha1.Hash;
            if( hash.Length < AuthenticationCodeLength )
            {
              throw new FileSystemInternalException( "Unexpected HMACSHA1 authentication value length." );
            }
            m_innerStream.Write( hash, 0, AuthenticationCodeLength );
          }
          else
          {
            // We are reading. Read the hmac value and make sure that it matches the calculated value.
            byte[] authenticationCode = new byte[ m_footerStream.ReservedFooter ];

            m_footerStream.GetFooter( authenticationCode, 0 );
            m_hmacSha1.TransformFinalBlock( new byte[ 0 ], 0, 0 );
            byte[] hash = m_hmacSha1.Hash;

            if( hash.Length < authenticationCode.Length )
            {
              throw new FileSystemInternalException( "Unexpected HMACSHA1 authentication value length." );
            }

            // Only the first 10 bytes of the 20-byte hash are compared.
            for( int index = 0; index < authenticationCode.Length; ++index )
            {
              if( hash[ index ] != authenticationCode[ index ] )
              {
                // A tampered or corrupt entry shows up only here, after all of its data has been
                // read.
                throw new ZipIOException( "The calculated authentication value does not match the reported value." );
              }
            }
          }//end is footer stream

          // Close the internal stream.... 
          m_innerStream.Close();
          //and tell the Rijndael algorithms to clean up.
          m_rijndael.Dispose();
        }//end disposing

        m_innerStream = null;
        m_rijndael = null;
        m_hmacSha1 = null;

        m_disposed = true;
      }
    }


    #endregion

    #region Methods: Private

    private void CheckIfDisposed()
    {
      if( m_disposed )
      {
        throw new ObjectDisposedException( "ChecksumStream", "Cannot access a stream once it has been closed." );
      }
    }

    #endregion

    #endregion

    #region Internal data members

    private bool m_disposed;
    private const int AuthenticationCodeLength = 10;

    private System.IO.Stream m_innerStream;
    private HeaderFooterStream m_footerStream; // Used only for reading
    private RijndaelCtrMode m_rijndael;
    private HMACSHA1 m_hmacSha1;

    #endregion

    #endregion
  } // end AesEncryptionStream
} // end namespace WelmeVio.Data.Zip
