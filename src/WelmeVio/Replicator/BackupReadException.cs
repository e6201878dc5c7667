/*
 * Exception for failed backup reads, passing an int error code, optionally with a message, to
 * Win32ExceptionEx and supporting serialization.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class BackupReadException : WelmeVio.Win32.Win32ExceptionEx
{
	public BackupReadException( int error, string message
	) :
		base( error, message )
	{ }

	public BackupReadException( int error
	) :
		base( error )
	{ }

	public BackupReadException(
		SerializationInfo info,
		StreamingContext context
	) :
		base( info, context )
	{ }
}
