using System;

namespace WelmeVio.BA.SMS
{
	/// <summary>
	/// A text message to one or more phone numbers (comma separated), sent through the vendor's
	/// SMS service. That service can't be reached from here: sending fails with an SmsException
	/// and the message keeps the Error status.
	/// </summary>
	public class SmsMessage
	{
		public enum SmsStatus
		{
			NotSent,
			Error,
			Sent,
			Delivered
		}

		private readonly string numbers;
		private readonly string message;

		public SmsMessage(string numbers, string message)
		{
			this.numbers = numbers;
			this.message = message;
			Status = SmsStatus.NotSent;
		}

		public SmsStatus Status { get; private set; }

		/// <summary>
		/// Why the message was not sent; empty until it fails.
		/// </summary>
		public string Error { get; private set; } = string.Empty;

		public void Send()
		{
			Status = SmsStatus.Error;
			Error = string.Format("The SMS service can't be reached: the message to {0} ({1} characters) was not sent", numbers, (message ?? string.Empty).Length);
			throw new SmsException(SmsErrorCode.ApiCommsError, Error);
		}
	}

	public class SmsException : Exception
	{
		public SmsException(SmsErrorCode errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		public SmsErrorCode ErrorCode { get; private set; }
	}
}
