using WelmeVio.Data.VersioningReconciler;
using WelmeVio.Functional;
using WelmeVio.IO.FileSystem;
using WelmeVio.IO.FileSystem.SpecialDirectories;
using WelmeVio.Logging;
using UserIdImpl.Settings;


namespace WelmeVio.Threading {
public enum RequestProcessingResult {
	Success, Failure
}
}
