/*
 * Outcome codes for a run, NotStarted (0), Failed and OK, plus the delegate for events carrying
 * ExitCodeEventArgs.
 */
namespace WelmeVio.ServiceProcess {
[WelmeVio.Globalization.LocalizedSetting]
public enum ExitCode { 
	[WelmeVio.Globalization.Description("Failed to start")] NotStarted, 
	[WelmeVio.Globalization.Description("Failed during execution")] Failed, 
	[WelmeVio.Globalization.Description("OK")] OK 
}
public delegate void ExitCodeEventHandler(object sender, ExitCodeEventArgs eventArgs);
}
