/*
 * SMS result codes with fixed values; NoError is 0, every other value is an error.
 */
namespace WelmeVio.BA.SMS {
	public enum SmsErrorCode {
		NoError = 0,
		ApiUnauthorised = 1,
		SmsInvalidNumber = 2,
		SmsNoCredit = 3,
		SmsError = 4,
		ApiCommsError = 5,
		ApiUnknownException = 6,
		ApiLimitExceeded = 7,
	}
}
