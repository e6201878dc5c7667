namespace WelmeVio.BA.SMS {
	/// <summary>
	/// What ISmsSender.SendTestSmsAsync returns: the error code (NoError when the message went
	/// out) and the sender's message for the caller.
	/// </summary>
	public class SmsSendResponse {
		public SmsSendResponse(SmsErrorCode errorCode, string message) {
			ErrorCode = errorCode;
			Message = message;
		}

		public SmsErrorCode ErrorCode { get; }

		public string Message { get; }

		public bool WasSent {
			get { return ErrorCode == SmsErrorCode.NoError; }
		}
	}
}
