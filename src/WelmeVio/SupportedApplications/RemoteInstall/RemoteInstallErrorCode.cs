/*
 * Reasons a remote install can fail, with Unknown as the zero default.
 */
using WelmeVio.Globalization;


namespace WelmeVio.SupportedApplications.RemoteInstall {
public enum RemoteInstallErrorCode { 
	Unknown, MachineNotFound, FirewallClosed, PSRemotingNotEnabled, AccessDenied, AdminShare, RemoteProcess
}
}
