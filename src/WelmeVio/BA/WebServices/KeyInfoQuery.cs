/*
 * Sends a key-info POST to the licensing endpoint and parses the JSON reply into a KeyInfoList.
 * DoQuery does this synchronously and DoQueryAsync does it on a BackgroundWorker; both paths raise
 * Finished with the result.
 */
using System;
using System.ComponentModel;
using WelmeVio.Text;
using ServiceStack.Text;

namespace WelmeVio.BA.WebServices
{
	public class KeyInfoQuery
	{
        public KeyInfoQuery(string key)
        {
            this.Key = key;
        }

		private readonly string URL = UrlBuilder.LicensingEndpointInfo.EndpointUrl;
		private readonly string postParams = "requestType=keyinfo&key={0}";

		public string Key { get; set; }

		/// <summary>
		/// Starts as an empty response, so when the POST fails callers get ContentType Empty and a
		/// null Value rather than null.
		/// </summary>
		private QueryResponse response = new QueryResponse(String.Empty);

		protected QueryResponse Response
		{
			get { return response; }
			set { response = value; }
		}

		private string DataForPOST
		{
			get { return String.Format(postParams, Key); }
		}

        private BackgroundWorker bg;
		public void DoQueryAsync()
		{
			bg = new BackgroundWorker();
			bg.DoWork += bg_DoWork;
			bg.RunWorkerCompleted += bg_RunWorkerCompleted;
			bg.RunWorkerAsync();
		}

		public QueryResponse DoQuery()
		{
			SendQuery();
			// Finished is raised on the calling thread before the response is returned.
			OnFinished(Response);
			return Response;
		}

		private void SendQuery()
		{
			WebQuery webQuery = new WebQuery(URL);
			String response;
			if (webQuery.POST(DataForPOST, out response))
			{
				// Only a successful POST replaces Response; otherwise the earlier one is kept.
				Response = new QueryResponse(response);
			}
		}

		private void bg_DoWork(object sender, DoWorkEventArgs e)
		{
			SendQuery();
			e.Result = Response;
		}

		private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			QueryResponse rval = null;
			// On a worker error or cancellation, Finished receives null instead of a response.
			if (e.Error == null && !e.Cancelled)
				rval = e.Result as QueryResponse;

			OnFinished(rval);
		}

		public event EventHandler<ResponseEventArgs> Finished;
		private void OnFinished(QueryResponse response)
		{
			if (Finished != null)
				Finished(this, new ResponseEventArgs(response));
		}

		public class QueryResponse
		{
			public enum ContentTypeEnum { Empty, Text }

			#region Members
            private readonly string text;
            #endregion

			public QueryResponse(String response)
			{
				text = response;
                // Blank text, or an HTML page matched case-insensitively on "<html", leaves Value
                // null. Anything else is parsed as JSON into a KeyInfoList.
                if (!StringHelper.IsNullOrWhiteSpace(response) && !response.ToLowerInvariant().Contains("<html"))
                {
                    Value = JsonSerializer.DeserializeFromString<KeyInfoList>(response);
                }
			}

			public ContentTypeEnum ContentType
			{
				get
				{
					if (String.IsNullOrEmpty(Text))
						return ContentTypeEnum.Empty;
					return ContentTypeEnum.Text;
				}
			}

			public String Text
			{
				get { return text; }
			}

			public KeyInfoList Value { get; set; }
		}

		public class ResponseEventArgs : EventArgs
		{
			private readonly QueryResponse response;

			public ResponseEventArgs(QueryResponse response)
			{
				this.response = response;
			}

			public QueryResponse Response
			{
				get { return response; }
			}
		}
	}
}
