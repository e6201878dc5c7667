/*
 * Outcomes of a test, with Success first and so the zero default.
 */
using WelmeVio.Globalization;


namespace WelmeVio.UserId {
public enum TestResult { 
	Success, 
	Failure,
	ServicesDown,
	TestIDExeNotFound,
	SecondaryLogon,
	UsernamePasswordFailed,
	UnableToLogon,
	AccountBlocked,
	ErrorAttached,
	CurrentUserIssue,
	SmsError
}
}
