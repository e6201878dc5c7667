/*
 * Builds the ALLO command text from a file size and an optional record size. Both values are
 * checked once in the constructor and are read-only afterwards. A record size of -1 means there is
 * no record size, and the R clause is then left out of the text. GetCopy clones the command
 * through the protected copy constructor, so the copy carries the same two values.
 */
using System;
using System.Globalization;

namespace WelmeVio.Data.Legacy.Ftp.Engine
{
  /// <summary>
  /// Represents an <b>ALLO</b> FTP command
  /// (defined in "File Transfer Protocol (RFC 959)" http://www.ietf.org/rfc/rfc959.txt).
  /// </summary>
  internal class AllocateFtpCommand : FtpCommand
  {
    #region Private Data Members

    //  File Size in Bytes
    private long m_maxFileSize;
    //  Maximum size of a record within the file in bytes
    private long m_maxRecordSize = -1;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AllocateFtpCommand"/> class using the values 
    /// provided.
    /// </summary>
    /// <param name="maxFileSize">
    /// A long integer value containing the maximum file size in bytes.
    /// </param>
    /// <param name="maxRecordSize">
    /// A long integer value containing the maximum record size in bytes.
    /// </param>
    public AllocateFtpCommand(long maxFileSize, long maxRecordSize)
    {
      // Zero is accepted for both sizes. Only a negative file size or a record size below -1 is
      // rejected, which keeps -1 reserved as the "none" value.
      if (maxFileSize < 0)
      {
        throw new ArgumentException("The maximum file size cannot be negative.", "maxFileSize");
      }

      if (maxRecordSize < -1)
      {
        throw new ArgumentException("The maximum record size cannot be less than -1.", "maxRecordSize");
      }

      this.m_maxFileSize = maxFileSize;
      this.m_maxRecordSize = maxRecordSize;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AllocateFtpCommand"/> class using the values 
    /// provided.
    /// </summary>
    /// <param name="maxFileSize">
    /// A long integer value containing the maximum file size in bytes.
    /// </param>
    public AllocateFtpCommand(long maxFileSize)
      : this(maxFileSize, -1)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AllocateFtpCommand"/> class 
    /// containing the same values as the specified <see cref="AllocateFtpCommand"/>.
    /// </summary>
    /// <param name="template">
    /// An <see cref="AllocateFtpCommand"/> from which values will populate 
    /// the new command.
    /// </param>
    protected AllocateFtpCommand(AllocateFtpCommand template)
      : base(template)
    {
      this.m_maxFileSize = template.m_maxFileSize;
      this.m_maxRecordSize = template.m_maxRecordSize;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the maximum size of the file in bytes.
    /// </summary>
    public long MaxFileSize
    {
      get { return this.m_maxFileSize; }
    }

    /// <summary>
    /// Gets the maximum size of a file record in bytes.
    /// If the value is -1 its is supposed to be ignored.
    /// </summary>
    public long MaxRecordSize
    {
      get { return this.m_maxRecordSize; }
    }

    #endregion

    #region Overriding Methods

    public override BaseFtpCommand GetCopy()
    {
      return new AllocateFtpCommand(this);
    }

    public override string ToString()
    {
      // Invariant formatting keeps the digits independent of the thread's culture. Example: sizes
      // 1000 and 512 give "ALLO 1000 R 512", and 1000 alone gives "ALLO 1000".
      string command = "ALLO " + this.m_maxFileSize.ToString(CultureInfo.InvariantCulture);

      if (this.m_maxRecordSize != -1)
      {
        command = command + " R " + this.m_maxRecordSize.ToString(CultureInfo.InvariantCulture);
      }

      return command;
    }

    #endregion
  }
}
