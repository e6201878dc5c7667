/*
 * Tar-specific file system exception whose Message adds the host tar file's full name on a new
 * line when the exception carries an item with a host file. Every constructor passes into the
 * four-argument one, using null for any item or inner exception it was not given.
 */
using System;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Tar
{
  public class TarException : FileSystemException
  {
    public override string Message
    {
      get
      {
        string baseMessage = base.Message;

        if( Item != null && Item.HostFile != null)
        {
          // Reading FullName may throw; if it does, the plain base message is returned instead.
          try
          {
            return ( baseMessage +  Utils.Environment.XceedEnvironment.NewLine + "Tar file: " + Item.HostFile.FullName);
          }
          catch { }
        }
        

        return baseMessage;
      }
    }

    public TarException( string message )
      : this( message, (FileSystemItem)null, (Exception)null)
    { }

    public TarException( string message, Exception inner )
      : this( message, (FileSystemItem)null, inner )
    { }

    public TarException( string message, FileSystemItem item )
      : this( message, item, (Exception)null )
    { }

    public TarException( string message, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    { }
  }
}
