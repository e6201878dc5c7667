/*
 * Fetches cloud settings from a web service and turns the reply into a
 * CloudCityWebServiceResponse. The request URL carries escaped version, build, installation and
 * licence values as its query. A 301 or 302 reply is followed by sending the request again to the
 * Location header; any other non-200 code gives a response holding only the status. A 200 body is
 * parsed as JSON into garbage-collection flags and rate-limiter entries. Any exception from
 * sending or parsing is wrapped in a response rather than thrown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WelmeVio.BA.Licensing;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Custom;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Web;
using Newtonsoft.Json;
using System.Collections.Generic;
using HttpClientFactory = WelmeVio.Web.HttpClientFactory;

namespace WelmeVio.BA.CloudCity.Status {

	public class CloudCityWebServiceClient {
		public static async Task<CloudCityWebServiceResponse> GetCloudCitySettingsFromWebService() {
			return await SendRequestAndProcessResponse( GenerateRequestUrl(UrlBuilder.CloudCityWebServiceClient.RequestUrl) );
		}

		public static async Task<CloudCityWebServiceResponse> SendRequestAndProcessResponse( string url ) {
			// Each call, including each redirect hop, uses its own client with a 10-second
			// timeout.
			using ( var httpClient = HttpClientFactory.Create(TimeSpan.FromSeconds(10) )) {
				try {
					var response = await httpClient.GetAsync( url );
					// Only 301 and 302 are followed; codes such as 307 fall to the non-OK branch.
					if ( response.StatusCode == System.Net.HttpStatusCode.MovedPermanently || response.StatusCode == System.Net.HttpStatusCode.Found) {
						// A redirect with no Location header throws here and is returned through
						// the catch below like any other failure.
						var location = response.Headers.Location.ToString();
						EventLog.LogDebug( EventLevel.Info, nameof( CloudCityWebServiceClient ), $"Redirecting to {location}"  );
						return await SendRequestAndProcessResponse( location);
					} else if ( response.StatusCode != System.Net.HttpStatusCode.OK ) {
						return new CloudCityWebServiceResponse( response );
					} else {
						var webServiceResponse = await CreateWebServiceResponse( response );
						return webServiceResponse;
					}
				} catch (Exception ex) {
					return new CloudCityWebServiceResponse( ex );
				}
			}
		}

		private const string Enabled = "enabled";
		private const string Disabled = "disabled";
		private const string Unchanged = "unchanged";
		/// <summary>
		/// Keys use the default ordinal comparison, so "Enabled" with a capital letter is not
		/// found.
		/// </summary>
		private static readonly Dictionary<string, CloudCityGarbageCollectionEnableStatus> PropertyStatusMap = new Dictionary<string, CloudCityGarbageCollectionEnableStatus> {
			{Enabled, CloudCityGarbageCollectionEnableStatus.Enabled},
			{Disabled, CloudCityGarbageCollectionEnableStatus.Disabled},
			{Unchanged, CloudCityGarbageCollectionEnableStatus.Unchanged},
		};

		private static string GenerateRequestUrl( string url ) {
			var preferences = BasicPreferences.GetInstance();
			var version = Uri.EscapeDataString( preferences.VersionNumber );
			var build = Uri.EscapeDataString( CustomBuild.Instance.Name );
			var installationGuid = Uri.EscapeDataString( preferences.InstallationGuid );
			var license = Uri.EscapeDataString( BALicenseManager.GetLicenseDescription() );
			// Each value is escaped so that spaces or '&' in, say, the licence description can't
			// break the query string.
			return $"{url}?version={version}&build={build}&installationGUID={installationGuid}&license={license}";
		}

		private static async Task<CloudCityWebServiceResponse> CreateWebServiceResponse( HttpResponseMessage response ) {
			// Template for DeserializeAnonymousType: it sets only the shape and member types of
			// the expected JSON, including a nullable upper bound.
			var json = new {
				default_garbage_collection_enabled = true,
				garbage_collection_enable_status = Unchanged,
				limiterConfig = new[] {
					new {
						serviceUrl = "",
						maxRps = 0,
						allowOverride = false,
						includeUserDefined = false,
						conditionAtLeast = 0,
						conditionAtMost = (int?)null,
						conditionIsZero = false
					}
				}
			};
			var responseJson = await response.Content.ReadAsStringAsync();
			var jsonString = responseJson;
			// A non-empty registry value replaces the received body, so parsing can be tried with
			// a fixed reply while the real status code is still reported.
			var webServiceResponseForDebug = ConfigHelper.RegistryOnly.GetProperty( "", "CCWebServiceResponseForDebug", string.Empty );
			if ( !string.IsNullOrEmpty( webServiceResponseForDebug ) ) {
				jsonString = webServiceResponseForDebug;
			}
			var responseData = JsonConvert.DeserializeAnonymousType( jsonString, json );
			return new CloudCityWebServiceResponse( response ) {
				DefaultGarbageCollectionEnabled = responseData.default_garbage_collection_enabled,
				GarbageCollectionEnableStatus = MapPropertyToEnableStatus( responseData.garbage_collection_enable_status ),
				LimiterConfig = responseData.limiterConfig == null
					? null
					: new CloudLimiterConfig( responseData.limiterConfig.Select(
						item => new CloudLimiterConfigEntry( item.serviceUrl, 
															 item.maxRps, 
															 item.allowOverride, 
															 item.allowOverride ? item.includeUserDefined : false, 
															 item.conditionIsZero ?0 : item.conditionAtLeast, 
															 item.conditionIsZero ? (int?)0 : item.conditionAtMost )
					) )
			};
		}

		private static CloudCityGarbageCollectionEnableStatus MapPropertyToEnableStatus( string property ) {
			// Null or unknown values, such as "Enabled", are logged and treated as Unchanged.
			if (property == null || !PropertyStatusMap.TryGetValue( property, out var propertyStatus )) {
				EventLog.AlternateLog( "CloudCity", $"Web service returned unsupported CloudCity GC enable status '{property}' - defaulting to '{Unchanged}'" );
				propertyStatus = CloudCityGarbageCollectionEnableStatus.Unchanged;
			}
			return propertyStatus;
		}
	}
}
