using System.Threading.Tasks;
using WelmeVio.BA.Helpers;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.SMS {
	/// <summary>
	/// Sends the test SMS of the CryptoSafeGuard settings (the Web API's Sms/Test route): a test
	/// line naming this machine, the optional text after it as the warnings carry it. A message
	/// that is not sent comes back with its error code and reason.
	/// </summary>
	public class SmsSender : ISmsSender {
		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		private static string lsTestMessage = "Test message from machine '{0}'.";

		static SmsSender() {
			LocalizedSettings.Load(typeof(SmsSender));
		}

		public Task<SmsSendResponse> SendTestSmsAsync(string phoneNumber, string optionalText) {
			return Task.Run(() => {
				string message = string.Format(lsTestMessage, MachineNameHelper.GetComputerName(WindowsInfo.Instance.FullMachineName));
				if (!string.IsNullOrWhiteSpace(optionalText)) {
					message += string.Format(" - {0}", optionalText);
				}
				try {
					new SmsMessage(phoneNumber, message).Send();
					return new SmsSendResponse(SmsErrorCode.NoError, string.Empty);
				}
				catch (SmsException e) {
					return new SmsSendResponse(e.ErrorCode, e.Message);
				}
			});
		}
	}
}
