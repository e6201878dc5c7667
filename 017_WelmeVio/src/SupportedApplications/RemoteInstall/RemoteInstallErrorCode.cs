using WelmeVio.Globalization;
using WelmeVio.Windows.OperatingSystem.RPC;


namespace WelmeVio.SupportedApplications.RemoteInstall {
public enum RemoteInstallErrorCode { 
	Unknown, MachineNotFound, FirewallClosed, PSRemotingNotEnabled, AccessDenied, AdminShare, RemoteProcess
}
}
