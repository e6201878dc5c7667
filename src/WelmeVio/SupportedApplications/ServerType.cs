/*
 * Server application kinds; Exchange is the only value and so the default.
 */
namespace WelmeVio.SupportedApplications {
public enum ServerType {
	Exchange
}
}
