using System;

namespace WelmeVio.Data.Legacy.Utils.Exceptions
{
	/// <summary>
	/// Throws the argument exceptions of the library with their parameter, value and message.
	/// </summary>
	internal static class ThrowException
	{
		public static void ThrowArgumentOutOfRangeException(string paramName, object actualValue, string message)
		{
			throw new ArgumentOutOfRangeException(paramName, actualValue, message);
		}

		public static void ThrowArgumentException(string message, string paramName, Exception innerException)
		{
			throw new ArgumentException(message, paramName, innerException);
		}
	}

	/// <summary>
	/// Sorts the exceptions a component may let through to its caller as they are from those it
	/// wraps in its own exception.
	/// </summary>
	internal static class ExceptionFilter
	{
		public static bool IsPublicException(this Exception exception)
		{
			return exception is ArgumentException
				|| exception is InvalidOperationException
				|| exception is NotSupportedException
				|| exception is OutOfMemoryException
				|| exception is System.Threading.ThreadAbortException
				|| exception is WelmeVio.Data.Legacy.FileSystem.FileSystemException;
		}
	}
}
