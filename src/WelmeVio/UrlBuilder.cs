/*
 * Builds the application's service URLs from a base URL and fixed paths. Each URL can be replaced
 * by a named configuration setting. GenerateUrl joins base and path with one slash between them,
 * then asks ConfigHelper for the setting, passing the joined URL as its default. BaseUrl is itself
 * read from configuration on every access, so nothing is cached. The IUrlBuilder members expose
 * three of these URLs through an instance.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Config;

namespace WelmeVio
{
	public class UrlBuilder : IUrlBuilder
	{
		#region IUrlBuilder Members

		public string KeyActivationUrl { get { return KeyActivation.Url; } }
		public string KeyActivationRefererUrl{ get { return KeyActivation.RefererUrl; } }
		public string BasicPreferencesBaseUrl { get { return BasicPreferences.PrineRexBaseUrl; } }

		#endregion IUrlBuilder Members

		private static string BaseUrl { get { return ConfigHelper.GetProperty("", "BaseUrl", "https://www.vendor.example"); } }

		/// <summary>
		/// Examples: "x/" with "/p" gives "x/p"; "x" with "p" gives "x/p"; an empty path leaves the
		/// base unchanged. Only one slash at the join is handled, so "x//" with "/p" gives "x//p".
		/// </summary>
		private static string GenerateUrl(string urlSettingName, string baseUrl, string urlPath)
		{
			if (urlPath.StartsWith("/") && baseUrl.EndsWith("/"))
			{
				baseUrl = baseUrl.Remove(baseUrl.Length - 1);
			}
			else if (!string.IsNullOrEmpty(urlPath) && !urlPath.StartsWith("/") && !baseUrl.EndsWith("/"))
			{
				baseUrl += "/";
			}
			
			var url = baseUrl + urlPath;

			// An empty setting name skips the lookup and returns the joined URL.
			if (!string.IsNullOrEmpty(urlSettingName))
			{
				url = ConfigHelper.GetProperty("", urlSettingName, url);
			}
			
			return url;
		}

		public class KeyActivation
		{
			public static string Url { get { return GenerateUrl("KeyActivation.Url", BaseUrl, "/PrineRexV6/autoactivate.php"); } }
			public static string RefererUrl { get { return GenerateUrl("KeyActivation.RefererUrl", BaseUrl, "/v6app/"); } }
		}

		public class VersionInfo
		{
			public static string ServiceUrl { get { return GenerateUrl("VersionInfo.ServiceUrl", BaseUrl, "/services/ver_number_tracker.php"); } }
		}

		public static class LicensingEndpointInfo
		{
			public static string EndpointUrl { get { return GenerateUrl("LicensingEndpointInfo.EndpointUrl", BaseUrl, "/services/interface/index.php"); } }
		}

		public class CMC
		{
			public static string DefaultCMCUrl { get { return GenerateUrl("DefaultCMCUrl", BaseUrl, "/cmc/submit.php"); } }
			public static string CMCUrl { get { return GenerateUrl("CMC.CMCUrl", BaseUrl, "/cmc"); } }
		}

		public class SupportRequest
		{
			public static string Url { get { return GenerateUrl("SupportRequest.Url", BaseUrl, "/services/support_request.php"); } }
		}

		public class SettingsWebServiceClient
		{
			public static string RequestUrl { get { return GenerateUrl("SettingsWebServiceClient.RequestUrl", BaseUrl, "/services/settings.php"); } }
		}

		public class CryptoSafeGuardWebServiceClient
		{
			public static string RequestUrl { get { return GenerateUrl("CryptoSafeGuardWebServiceClient.RequestUrl", BaseUrl, "/services/cryptosafeguard.php"); } }
		}

		public class CloudCityWebServiceClient
		{
			public static string RequestUrl { get { return GenerateUrl("CloudCityWebServiceClient.RequestUrl", BaseUrl, "/services/cloudcity.php"); } }
		}

		public class WinImageEngine
		{
			public static string SPMHandlingDefaultURL { get { return GenerateUrl("WinImageEngine.SPMHandlingDefaultURL", BaseUrl, "/services/getuidefaults.php"); } }
		}

		public class UsageLogsWebQuery
		{
			public static string BaseURL { get { return GenerateUrl("UsageLogsWebQuery.BaseURL", BaseUrl, "/services/interface/usagelogs.php"); } }
		}

		public class WebLoggingQuery
		{
			public static string BaseURL { get { return GenerateUrl("WebLoggingQuery.BaseURL", BaseUrl, "/services/interface/logging.php"); } }
		}

		public class BasicPreferences
		{
			public static string PrineRexBaseUrl
			{
				get 
				{
					// The empty path makes GenerateUrl return the base or its configured override.
					// One trailing slash is then stripped: "x/" becomes "x", while "x//" becomes
					// "x/".
					var url = GenerateUrl("BasicPreferences.PrineRexBaseUrl", BaseUrl, "");

					if (url.EndsWith("/"))
					{
						url = url.Remove(url.Length - 1);
					}

					return url;
				}
			}
		}

		public class ConfigurationProvider
		{
			/// <summary>
			/// These use their own fixed host, not BaseUrl, so changing BaseUrl does not move them;
			/// only their own settings replace them.
			/// </summary>
			public static string CSGDetectionUrl { get { return GenerateUrl("ConfigurationProvider.CSGDetectionUrl", "https://data.vendor.example", "/csgdetection.php"); } }
			public static string CSGWhitelistUrl { get { return GenerateUrl("ConfigurationProvider.CSGWhitelistUrl", "https://data.vendor.example", "/csgwhitelist.php"); } }
		}

		public class SMS
		{
			public static string Url { get { return GenerateUrl("SMS.Url", "https://cmc.vendor.example", "/sms.php"); } }
		}

	}
}
