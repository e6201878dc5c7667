/*
 * Application exception for tar errors that carries a message and, optionally, an inner exception.
 */
using System;

namespace WelmeVio.Data.Tar
{
  public class QuickTarException : ApplicationException
  {
    public QuickTarException( string message )
      : base( message )
    { }

    public QuickTarException( string message, Exception inner )
      : base( message, inner )
    { }
  }
}
