/*
 * Exception for failed backup writes, built like the read exception from an error code and
 * optional message, plus a constructor wrapping another exception with serialization support.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class BackupWriteException : WelmeVio.Win32.Win32ExceptionEx
{
	public BackupWriteException( int error, string message
	) :
		base( error, message )
	{ }

	public BackupWriteException( int error
	) :
		base( error )
	{ }

	/// <summary>
	/// Wraps an inner exception with a message rather than an error code.
	/// </summary>
	public BackupWriteException( string message, Exception innerException
	) :
		base( message, innerException )
	{ }

	public BackupWriteException(
		SerializationInfo info,
		StreamingContext context
	) :
		base( info, context )
	{ }
}
