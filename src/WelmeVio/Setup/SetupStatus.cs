/*
 * Kind of setup run, FirstInstall (0), Upgrade or Continuation.
 */
using WelmeVio.BA.Help;
using WelmeVio.Globalization;


namespace WelmeVio.Setup {
public enum SetupStatus { 
	FirstInstall,
	Upgrade, 
	Continuation 
}
}
