/*
 * Summarises an exception, or an outcome that is not an exception, as serializable readonly
 * strings plus a flag telling which it is. The public constructor taking an exception stores its
 * full type name and its ToString text. The other constructors store the given strings unchanged.
 */
namespace WelmeVio.Logging.ContextLogger
{
	using	System;
	using	System.Runtime.Remoting.Messaging;
	
	/// <summary>
	/// Summarises any exception thrown by a method call.
	/// </summary>
	[Serializable]
	public class ExceptionDetail
	{
		public readonly string ExceptionName;
		public readonly string ExceptionMessage;
		public readonly bool IsException;

		// Non-Exception
		public ExceptionDetail(string exceptionName, string exceptionMessage)
		{
			IsException = false;
			ExceptionName = exceptionName;
			ExceptionMessage = exceptionMessage;
		}

		// Exception 
		public ExceptionDetail(Exception exception)
		{
			IsException = true;
			ExceptionName = exception.GetType().FullName;
			ExceptionMessage = exception.ToString();
		}

		internal ExceptionDetail(bool isException, string exceptionName, string exceptionMessage)
		{
			IsException = isException;
			ExceptionName = exceptionName;
			ExceptionMessage = exceptionMessage;
		}

		private static string GetExceptionName(IMethodReturnMessage returnedMessage)
		{
			// Reads the exception from a remoting method return message and gives an empty string
			// when the call returned normally.
			if(returnedMessage.Exception != null)
				return returnedMessage.Exception.GetType().ToString();
			else
				return string.Empty;
		}

		private static string GetExceptionMessage(IMethodReturnMessage returnedMessage)
		{
			if(returnedMessage.Exception != null)
				return returnedMessage.Exception.Message;
			else
				return "";
		}
	}
}
