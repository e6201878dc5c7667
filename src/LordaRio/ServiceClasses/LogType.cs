/*
 * Five log categories, with values running from 0 (Debug) to 4 (FileAndConsole).
 */
namespace LordaRio.ServiceClasses {
	public enum LogType {
		Debug,
		Info,
		Warning,
		Error,
		FileAndConsole
	}
}
