/*
 * Posts one usage log file to the web service and turns the reply text into a QueryResponse. A
 * reply of Empty covers both no answer and a local failure.
 */
using System;

using WelmeVio.Logging;
using WelmeVio.Text;


namespace WelmeVio.BA.WebServices
{
	public static class UsageLogsWebQuery
	{
		[WelmeVio.Settings.ObsoleteStaticSetting]
		private static string BaseURL;

		[WelmeVio.Settings.ObsoleteStaticSetting]
		private static string FallbackURL;

		static UsageLogsWebQuery()
		{
		}

		public static QueryResponse UploadUsageLog(string fullpath)
		{
			// Returned unchanged, with ContentType Empty, when POST returns false or any step
			// throws.
			QueryResponse response = new QueryResponse(string.Empty);
			try
			{
				string logHeader = UsageLogReader.ReadHeader(fullpath);

				string[] logEvents = UsageLogReader.ReadEvents(fullpath);

				// For example, header "H" and events ["a","b"] give "header=H&events=a~b".
				string postData = string.Format("header={0}&events={1}", 
					logHeader, string.Join("~", logEvents)); // "~" content char was chosen as it doesn't seem to conflict with any other chars we use

				WebQuery query = new WebQuery(UrlBuilder.UsageLogsWebQuery.BaseURL);
				string queryResultResponse = string.Empty;

				if (query.POST(postData, out queryResultResponse))
				{
					response = new QueryResponse(queryResultResponse);
				}
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("UsageLogsWebQuery", ex.ToString());
			}

			return response;
		}

		public class QueryResponse
		{
			public readonly string Text;
			public readonly ContentTypeEnum ContentType;

			public QueryResponse(string response)
			{
				this.Text = response;

				if (!Text.IsNullOrWhiteSpace())
				{
					// The ERR prefix is tested before SUCCESS, and both tests are case-sensitive,
					// so "success" is Unidentified.
					if (this.Text.StartsWith("ERR"))
					{
						ContentType = ContentTypeEnum.Error;
						return;
					}

					if (this.Text.StartsWith("SUCCESS"))
					{
						ContentType = ContentTypeEnum.Success;
						return;
					}

					ContentType = ContentTypeEnum.Unidentified;
				}
			}
		}

		public enum ContentTypeEnum
		{
			/// <summary>
			/// Must stay first: as value 0 it is what a blank reply keeps, because no branch
			/// assigns ContentType.
			/// </summary>
			Empty,
			Success,
			Error,
			Unidentified
		}

	}
}
