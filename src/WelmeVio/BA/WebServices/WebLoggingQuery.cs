using System;
using Newtonsoft.Json;
using WelmeVio.BA.WebServices.Incidents;
using WelmeVio.Licensing;
using WelmeVio.Logging;

namespace WelmeVio.BA.WebServices
{
	/// <summary>
	/// Posts this installation's usage facts to the web logging service: the backups run since
	/// the last logging, the verifications, the Exchange facts
	/// and the incidents not sent yet. Incidents are marked as logged once the service answers
	/// SUCCESS.
	/// </summary>
	public class WebLoggingQuery
	{
		private readonly string URL = UrlBuilder.WebLoggingQuery.BaseURL;
		private readonly string postParams = "keyhash={0}&version={1}&backups={2}&verifications={3}&exchange={4}&incidents={5}";

		/// <summary>
		/// Starts as an Empty response, so a failed POST leaves DoQuery returning Empty and never
		/// null.
		/// </summary>
		private QueryResponse response = new QueryResponse(string.Empty);

		protected QueryResponse Response
		{
			get { return response; }
			set { response = value; }
		}

		public QueryResponse DoQuery()
		{
			IncidentInfo incidents = IncidentLog.GetUnsent();

			string postData = string.Format(postParams,
				Field(ProductManager.GetInstance().GetPrimaryProductKeyHash()),
				Field(CoreInfo.GetVersion()),
				Json(BackupInfo.GetCurrent().BackupStats),
				Json(VerificationInfo.GetCurrent().VerificationStats),
				Json(ExchangeInfo.GetCurrent()),
				Json(incidents.Incidents));

			WebQuery query = new WebQuery(URL);
			string responseString;
			// Only a successful POST replaces Response; otherwise the earlier response stays.
			if (query.POST(postData, out responseString))
			{
				Response = new QueryResponse(responseString);
			}

			if (Response.ContentType == QueryResponse.ContentTypeEnum.Success)
			{
				IncidentLog.MarkIncidentsAsLogged(incidents.Incidents);
			}
			else
			{
				EventLog.AlternateLog("WebLoggingQuery", "Web logging not accepted: " + Response.Text);
			}

			return Response;
		}

		private static string Json(object value)
		{
			return Field(JsonConvert.SerializeObject(value));
		}

		private static string Field(string value)
		{
			return Uri.EscapeDataString(value ?? string.Empty);
		}

		public class QueryResponse
		{
			public enum ContentTypeEnum
			{
				/// <summary>
				/// Null or whitespace text.
				/// </summary>
				Empty,
				Success,
				Error,
				Unidentified
			}

			public readonly string Text;
			public readonly ContentTypeEnum ContentType;

			/// <summary>
			/// The id the service gave the logged entry: what follows "SUCCESS" (after a space,
			/// colon or equals sign); empty for any other answer.
			/// </summary>
			public readonly string ReturnedID = string.Empty;

			public QueryResponse(string response)
			{
				this.Text = response;
				// The answer is told apart as the usage log upload's is (by its prefix), under the
				// same names.
				ContentType = (ContentTypeEnum)Enum.Parse(typeof(ContentTypeEnum), new UsageLogsWebQuery.QueryResponse(response).ContentType.ToString());
				if (ContentType == ContentTypeEnum.Success)
				{
					ReturnedID = this.Text.Substring("SUCCESS".Length).Trim(' ', ':', '=', '\r', '\n');
				}
			}
		}
	}
}
