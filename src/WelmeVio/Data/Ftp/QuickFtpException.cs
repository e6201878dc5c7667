using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Exception for err in QuickFtp
	/// </summary>
	public class QuickFtpException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QuickFtpException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public QuickFtpException(string message)
			: base(message)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QuickFtpException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public QuickFtpException(string message, Exception inner)
			: base(message, inner)
		{

		}
	}
}
