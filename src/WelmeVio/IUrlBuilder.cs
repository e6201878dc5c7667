/*
 * Read-only contract exposing three URL strings: key activation, its referer, and the preferences
 * base.
 */
namespace WelmeVio
{
	public interface IUrlBuilder
	{
		string KeyActivationUrl { get; }
		string KeyActivationRefererUrl { get; }
		string BasicPreferencesBaseUrl { get; }
	}
}
