using System;
using System.Runtime.Serialization;

namespace MountToolLib
{
  /// <summary>
  /// A virtual disk file that cannot be mounted: missing, or not a disk the APIs read.
  /// </summary>
  [Serializable]
  public class InvalidVHDException : ApplicationException
  {
    public InvalidVHDException(string message, Exception innerException)
      : base(message, innerException)
    { }

    public InvalidVHDException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }

  /// <summary>
  /// A mounting API failed to attach a virtual disk.
  /// </summary>
  [Serializable]
  public class VHDMountingException : ApplicationException
  {
    public VHDMountingException(string message, Exception innerException)
      : base(message, innerException)
    { }

    public VHDMountingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }

  /// <summary>
  /// A virtual disk whose volume is not NTFS, which the mounting API cannot expose.
  /// </summary>
  [Serializable]
  public class NonNTFSVHDException : VHDMountingException
  {
    public NonNTFSVHDException(string message, Exception innerException)
      : base(message, innerException)
    { }

    public NonNTFSVHDException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }

  /// <summary>
  /// An attached disk that cannot be used: it has no partition, or it will not come online.
  /// </summary>
  [Serializable]
  public class UnsupportedFormatException : ApplicationException
  {
    public UnsupportedFormatException()
      : base("The virtual disk holds no usable partition")
    { }

    public UnsupportedFormatException(Exception innerException)
      : base(innerException.Message, innerException)
    { }

    public UnsupportedFormatException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }

  /// <summary>
  /// The Windows virtual disk API (virtdisk) or DiskPart failed; ErrorCode is the Win32 error.
  /// </summary>
  [Serializable]
  public class MSAPIException : ApplicationException
  {
    public readonly uint ErrorCode;

    public MSAPIException(string message, Exception innerException)
      : base(message, innerException)
    { }

    public MSAPIException(string message, uint errorCode, string errorMessage)
      : base(string.Format("{0}. Error#{1} ({2})", message, errorCode, errorMessage))
    {
      this.ErrorCode = errorCode;
    }

    public MSAPIException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }
}
