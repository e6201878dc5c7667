
/*
 * Declares a handler for ApplicationKillerEventArgs, plus four values naming where an exception
 * was caught.
 */
namespace WelmeVio
{
	public delegate void ApplicationKillerEventHandler(object sender, ApplicationKillerEventArgs args);
	public enum ExceptionCatchMethod { AppDomainUnhandledException, ApplicationThreadException, ExceptionCatchingProgramCode, Other };
}
