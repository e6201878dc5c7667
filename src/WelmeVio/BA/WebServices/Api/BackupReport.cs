using System.ComponentModel;
using System.Net;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.Poller;
using WelmeVio.Functional;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Get Backup Report
	/// </summary>
	[Authenticate]
	[MachineNotFoundApiResponse]
	[ApiResponse(HttpStatusCode.NotFound, "Report not found")]
	[Route("/machines/{MachineId}/backupreport/{ExecutionKey}", "GET", Summary = @"Get backup report", Notes = @"Get backup report for the requested execution key.  Use ""format=html"" query string to get back the raw HTML for the report instead of the BackReportResponse DTO.")]
	public class BackupReport : IHasMachineId, IReturn<BackupReportResponse>
	{
		/// <summary>
		/// Gets or sets the machine identifier.
		/// </summary>
		/// <value>The machine identifier.</value>
		[MachineIdApiMember()]
        public string MachineId { get; set; } 

		/// <summary>
		/// Gets or sets a value indicating whether to use the short timeout.
		/// </summary>
		/// <value><c>true</c> if using the short timeout; otherwise, <c>false</c>.</value>
		[UseShortTimeoutApiMember()]
		public bool UseShortTimeout { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to only connect to known reachable machines.
		/// </summary>
		/// <value><c>true</c> to only connect to known reachable machines; otherwise, <c>false</c>.</value>
		[KnownReachableOnlyApiMember()]
		public bool KnownReachableOnly { get; set; }

		/// <summary>
		/// Gets or sets the execution key.
		/// </summary>
		/// <value>The execution key.</value>
		[ExecutionKeyApiMember()]
		public string ExecutionKey { get; set; }
	}

	/// <summary>
	/// Response DTO for BackupReport
	/// </summary>
	public class BackupReportResponse: IHasResponseStatus, IHasHtml
	{
		/// <summary>
		/// Raw HTML of the report
		/// </summary>
		/// <value>The raw HTML of the report.</value>
		[Description(@"Raw HTML of the report")]
		public string Html { get; set; }

		/// <summary>
		/// Response status
		/// </summary>
		/// <returns>Response status DTO</returns>
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

	/// <summary>
	/// Service implementation for BackupReport
	/// </summary>
	public class BackupReportService: RoutableRestServiceBase<BackupReport, BackupReportResponse>
	{
		/// <summary>
		/// Create a WebRoutes link for the service.
		/// </summary>
		/// <param name="key">The execution key to request </param>
		/// <returns>Link to service with replaced parameters</returns>
        public static Link Link(string key, MachineId machineId)
        {
			// The execution key and machine together identify one report; both feed the cache key.
			return new BackupReport
			{
				ExecutionKey = key,
				MachineId = machineId
			}.GetLink();
        }

		/// <summary>
		/// Properly typed and configured helper class
		/// </summary>
		protected override HelperBase RestServiceHelper { get { return new Helper(); } }

		/// <summary>
		/// Get handler for <see cref="BackupReport" />
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Report object</returns>
		protected sealed override BackupReportResponse ProcessGet(BackupReport request)
		{
			try
			{
				// A report that is not found comes back as null, and that is turned into a 404
				// below.
				BackupReporting.BackupReport brep = Util.IfValid(WebService.Instance.HistoryCache).GetReportByKey(request.ExecutionKey);
				if (brep == null)
				{
					throw new ServiceStack.Common.Web.HttpError(HttpStatusCode.NotFound, "report not found");
				}
				// The report is rendered as notification HTML.
				string html = ((Notification)brep).ToHTML();

				return new BackupReportResponse
				{
					Html = html
				};
			}
			catch (ServiceStack.Common.Web.HttpError)
			{
				// Existing HTTP errors are rethrown unchanged, so the 404 above is not wrapped a
				// second time.
				throw;
			}
			catch (System.Exception ex)
			{
				// Other exceptions are likely the case when trying to retrieve a log for an execution which does not have a report
				throw new ServiceStack.Common.Web.HttpError(HttpStatusCode.NotFound, ex);
			}
		}

		/// <summary>
		/// Helper class
		/// </summary>
		public class Helper: HelperBase
		{
			/// <summary>
			/// Is the caching feature enabled?
			/// </summary>
			public override bool CacheIsEnabled
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Gets the period for cache expiry for the current request
			/// </summary>
			/// <param name="request">Request</param>
			/// <returns>Period, or null for indefinite cache</returns>
			public override System.TimeSpan? CacheExpiryTimeSpan(BackupReport request)
			{
				// A report for a finished execution does not change, so it is cached indefinitely,
				// keyed on machine and execution key.
				return CacheExpiry.Indefinite;
			}

			/// <summary>
			/// Gets the key fields for the request for use generating
			/// the <see cref="RestServiceCache" />.
			/// </summary>
			/// <param name="request">Request</param>
			/// <returns>Keys</returns>
			protected override System.Collections.Generic.IEnumerable<string> GetKeyFields(BackupReport request)
			{
				return CollectKeys(request.MachineId, request.ExecutionKey);
			}

			public override Maybe<System.DateTime> LastModified(BackupReport request, bool forResponse)
			{
				// With no history cache present, no last-modified time is reported.
				Maybe<HistoryCache> historyCache = WebService.Instance.HistoryCache;
				return historyCache.Select(
					hc => hc.TimeStamp.ToUniversalTime()
				);
			}
		}
	}
}
