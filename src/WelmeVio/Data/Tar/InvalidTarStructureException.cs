/*
 * Exception for a tar file whose internal structure cannot be read. The one-argument constructor
 * supplies a default message, and every constructor passes its arguments on to TarException.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Tar
{
  public class InvalidTarStructureException : TarException
  {
    private const String DefaultMessage = "The internal structure of the tar file is invalid. The file may be corrupted, or it may not be a tar file.";

    public InvalidTarStructureException( AbstractFile tarFile )
      : this( DefaultMessage, tarFile )
    { }

    public InvalidTarStructureException( string message, AbstractFile tarFile )
      : base(message, tarFile)
    {
    }

    internal InvalidTarStructureException( string message )
      : base( message )
    { }
  }
}
