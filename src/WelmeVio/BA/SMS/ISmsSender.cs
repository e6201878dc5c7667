/*
 * Sends a test SMS asynchronously to a phone number, with optional text.
 */
using System.Threading.Tasks;

namespace WelmeVio.BA.SMS {

	public interface ISmsSender {
		Task<SmsSendResponse> SendTestSmsAsync(string phoneNumber, string optionalText);
	}
}
