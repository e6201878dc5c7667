/*
 * Result of one settings request: a status code, or an exception when the request failed, plus the
 * parsed settings when the reply was 200.
 */
using System;
using System.Net;
using System.Net.Http;
using WelmeVio.Cloud;

namespace WelmeVio.BA.CloudCity.Status {
	public class CloudCityWebServiceResponse {
		public CloudCityWebServiceResponse(HttpResponseMessage response) {
			StatusCode = response.StatusCode;
		}

		/// <summary>
		/// Leaves StatusCode null, so IsValid is false.
		/// </summary>
		public CloudCityWebServiceResponse(Exception exception) {
			Exception = exception;
		}

		/// <summary>
		/// A non-200 reply leaves the settings at their defaults: false, the enum default and a
		/// null limiter config.
		/// </summary>
		public bool IsValid => StatusCode == HttpStatusCode.OK && Exception == null;

		public HttpStatusCode? StatusCode { get; }

		public Exception Exception { get; }

		public bool DefaultGarbageCollectionEnabled { get; set; }

		public CloudCityGarbageCollectionEnableStatus GarbageCollectionEnableStatus { get; set; }

		public CloudLimiterConfig LimiterConfig { get; set; }
	}
}
