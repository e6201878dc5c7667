/*
 * Queries the licensing endpoint for the upgrade-protection (BackupCare) status of a product key
 * by POSTing requestType=getBackupcare and wrapping the reply text in a QueryResponse. DoQuery
 * runs synchronously, while DoQueryAsync runs the same SendQuery on a BackgroundWorker. Both
 * report through the Finished event. The class persists through SettingsBase, with its transient
 * fields marked NonSetting.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Licensing;

namespace WelmeVio.BA.WebServices {
	[Serializable]
	[ClassSetting(ClassSectionType.ClassNameOnly)]
	public class UpgradeProtectionQuery : SettingsBase {
		
		[NonSetting]
		private BackgroundWorker bg;
		    
		/// <summary>
		/// The primary product key is read when the object is constructed. Set KeyPrineRex to
		/// query a different key.
		/// </summary>
		private readonly string URL = UrlBuilder.LicensingEndpointInfo.EndpointUrl;
        /// <summary>
        /// Filled by DataForPOST; key "ABC" gives requestType=getBackupcare&amp;key=ABC.
        /// </summary>
        private readonly string postParams = "requestType=getBackupcare&key={0}";
		
		[ObsoleteSetting]
		private DateTime lastQuerySent;

        [NonSetting]
		private string keyPrineRex = ProductManager.GetInstance().PrimaryProductKey;
        [NonSetting]
        private QueryResponse response = new QueryResponse("");

        public UpgradeProtectionQuery()
          : base() {
            base.LoadSettings();
        }
			

		public UpgradeProtectionQuery(SerializationInfo info, StreamingContext context)
          : base(info, context) {
        }

		protected QueryResponse Response {
			get { return response; }
			set { response = value; }
		}

		private string DataForPOST {
			get { return string.Format(postParams, KeyPrineRex); }
		}

		public string KeyPrineRex {
			get { return keyPrineRex; }
			set { keyPrineRex = value; }
		}

		/// <summary>
		/// Neither DoQuery nor DoQueryAsync checks this before sending.
		/// </summary>
		public bool CanSendQuery {
			get { return !string.IsNullOrWhiteSpace(KeyPrineRex); }
		}

		public void DoQueryAsync() {
			// A new worker is created per call; its completed handler passes a null response to
			// Finished when the work threw or was cancelled.
			bg = new BackgroundWorker();
			bg.DoWork += new DoWorkEventHandler(bg_DoWork);
			bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
			bg.RunWorkerAsync();
		}

		public QueryResponse DoQuery() {
			SendQuery();
			OnFinished(Response);
			return Response;
		}

		private void SendQuery() {
			WebQuery query = new WebQuery(URL);
			string responseString = "";

			if (query.POST(DataForPOST, out responseString))
				this.Response = new QueryResponse(responseString);
		}

		private void bg_DoWork(object sender, DoWorkEventArgs e) {
			SendQuery();
			e.Result = this.Response;
		}

		private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			QueryResponse response = null;

			if (e.Error == null && e.Cancelled == false) {
				response = e.Result as QueryResponse;
			}
			OnFinished(response);
		}

		public event EventHandler<ResponseEventArgs> Finished;

		private void OnFinished(QueryResponse response) {
			if (Finished != null) {
				Finished(this, new ResponseEventArgs(response));
			}
		}

		public class QueryResponse {

			public enum ContentTypeEnum {
				Empty,
				Date,
				Error,
				Unidenfied,
			}

			private readonly string text;
			private DateTime date = DateTime.MinValue.Date;

			public QueryResponse(string response) {
				this.text = response;        
			}

			/// <summary>
			/// Order matters: empty text is checked first, then the ERROR_ prefix, then a parsable
			/// date, so "ERROR_..." counts as Error even if it parses, and any other non-date text
			/// is Unidenfied.
			/// </summary>
			public ContentTypeEnum ContentType {
				get {
					if (string.IsNullOrEmpty(this.Text)) return ContentTypeEnum.Empty;
					if (this.Text.StartsWith("ERROR_")) return ContentTypeEnum.Error;
					if (this.Date != DateTime.MinValue.Date) return ContentTypeEnum.Date;
					return ContentTypeEnum.Unidenfied;
				}
			}

			public string Text {
				get { return text; }
			}

			/// <summary>
			/// Parsed with the current culture on every read and truncated to midnight;
			/// DateTime.MinValue.Date stands for "no date", which ContentType relies on.
			/// </summary>
			public DateTime Date {
				get {
					DateTime d;
					if (DateTime.TryParse(this.Text, out d)) date = d.Date;
					return date;
				}
			}
		}

		public class ResponseEventArgs : EventArgs {
			private readonly QueryResponse response;

			public ResponseEventArgs(QueryResponse response) {
				this.response = response;
			}

			public QueryResponse Response {
				get { return response; }
			}
		}

	}
}
