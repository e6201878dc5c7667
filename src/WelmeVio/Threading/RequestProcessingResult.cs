/*
 * Reports whether processing a request succeeded; it has exactly two outcomes.
 */
using WelmeVio.Functional;
using WelmeVio.Logging;


namespace WelmeVio.Threading {
public enum RequestProcessingResult {
	Success, Failure
}
}
