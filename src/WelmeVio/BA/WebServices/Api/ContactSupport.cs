using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using WelmeVio.Functional;
using WelmeVio.Functional.Async;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// Contact support
	/// /machines/{MachineId}/contactsupport for POST new support request, GET to check progress, DELETE to cancel ongoing request.
	/// </summary>
	[Authenticate]
	[MachineNotFoundApiResponse]
	[ApiResponse(HttpStatusCode.InternalServerError, "Could not obtain contact support sender")]
	[ApiResponse(HttpStatusCode.ServiceUnavailable, "A request is already in progress")]
	[Route("/machines/{MachineId}/contactsupport", "POST", Summary = @"Raise support request", Notes = @"Raise a new support request with option to send diagnostics.")]
	[Route("/machines/{MachineId}/contactsupport", "GET", Summary = @"Check support request progress", Notes = @"Check on progress of an existing support request.")]
	[Route("/machines/{MachineId}/contactsupport", "DELETE", Summary = @"Cancel support request", Notes = @"Cancel a support request that is currently in progress.")]
	public class ContactSupport : IHasMachineId, IReturn<ContactSupportResponse>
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
		/// Email address of sender.
		/// </summary>
		/// <value>Email address of sender.</value>
		[ApiMember(Description = @"Email address of sender", ParameterType = "body", DataType = "string", Verb = "POST", IsRequired = false)]
		public string EmailAddress { get; set; }

		/// <summary>
		/// Email subject.
		/// </summary>
		/// <value>Email subject.</value>
		[ApiMember(Description = @"Email subject", ParameterType = "body", DataType = "string", Verb = "POST", IsRequired = false)]
		public string Subject { get; set; }

		/// <summary>
		/// Email message body.
		/// </summary>
		/// <value>Email message body.</value>
		[ApiMember(Description = @"Email message body", ParameterType = "body", DataType = "string", Verb = "POST", IsRequired = false)]
		public string Message { get; set; }

		/// <summary>
		/// Whether to send diagnostics.
		/// </summary>
		/// <value>Whether to send diagnostics.</value>
		[ApiMember(Description = @"Should diagnostics be included?", ParameterType = "body", DataType = "boolean", Verb = "POST", IsRequired = false)]
		public bool SendDiagnostics { get; set; }
	}

	/// <summary>
	/// Response DTO for ContactSupport request.
	/// </summary>
	public class ContactSupportResponse : IHasResponseStatus
	{
		/// <summary>
		/// Status of ongoing contact support request.
		/// </summary>
		[Description(@"Status of support request")]
		[ApiAllowableValues("ContactSupportStatus", typeof(ContactSupportStatus))]
		public ContactSupportStatus Status { get; set; }

		/// <summary>
		/// Percentage progress for support request which is in progress.
		/// </summary>
		[Description(@"Support request progress percent")]
		public double ProgressPercent { get; set; }

		/// <summary>
		/// DateTime of last support request.
		/// </summary>
		[Description(@"Time of last support request")]
		public DateTime? LastSupportRequestDateTime { get; set; }

		/// <summary>
		/// ID of last support request.
		/// </summary>
		[Description(@"ID of last support request")]
		public string LastSupportRequestID { get; set; }

		/// <summary>
		/// Response status
		/// </summary>
		/// <returns>Response status DTO</returns>
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

	/// <summary>
	/// Service for ContactSupport
	/// </summary>
	public class ContactSupportService : RoutableRestServiceBase<ContactSupport, ContactSupportResponse>
	{
		/// <summary>
		/// Create a WebRoutes link for the service.
		/// </summary>
		/// <param name="machineId">Target machine</param>
		/// <returns>Link</returns>
		public static Link Link(MachineId machineId)
		{
			// The link targets POST, which raises a new support request.
			return new ContactSupport { MachineId = machineId }.GetLink("POST");
		}

		/// <summary>
		/// A properly typed and configured helper class
		/// </summary>
		protected override HelperBase RestServiceHelper { get { return new Helper(); } }

		/// <summary>
		/// Post handler for <see cref="ContactSupport" />
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Response</returns>
		protected sealed override ContactSupportResponse ProcessPost(ContactSupport request)
		{
			// Validation happens here, before the background task starts, so a missing sender
			// fails on this request thread.
			var contactSupportSender = Util.IfValid(WebService.Instance.ContactSupportSender);

			// The sender signals through proceed whether it accepted the request. Take blocks
			// until that signal arrives, so the reply waits for acceptance but not for the send to
			// finish.
			using (var proceed = new MVar<bool>())
			{
				// Start the request
				WelmeVio.Functional.Async.Async.IgnoreExceptions(Task.Factory.StartNew(() =>
				{
					// Exceptions from the background send are ignored; they never reach this
					// request.
					contactSupportSender.ContactSupport(request, proceed);
				}));

				// False means another request is already in progress, and this reports 503.
				if (!proceed.Take())
				{
					throw new ServiceStack.Common.Web.HttpError(HttpStatusCode.ServiceUnavailable, "Contact support is already in progress");
				}

				// Get the progress
				return ProcessGet(request);
			}
		}

		/// <summary>
		/// Gets handler for <see cref="ContactSupport" /> for getting progress status of current request.
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Response</returns>
		protected sealed override ContactSupportResponse ProcessGet(ContactSupport request)
		{
			var contactSupportSender = Util.IfValid(WebService.Instance.ContactSupportSender);

			// Get the status
			var status = contactSupportSender.Status;

			// Calculate percentage progress (if any)           
			var progressPercent = (status != ContactSupportStatus.InProgress) ? 0.0 :
				(contactSupportSender.ProgressState.Progress * 100.0 / contactSupportSender.ProgressState.MaxProgress);

			// Status is read a second time here, so it can differ from the value used to compute
			// the percentage. The percentage is 0 unless the status is in progress; for example,
			// progress 30 of MaxProgress 120 gives 25.
			return new ContactSupportResponse
			{
				Status = contactSupportSender.Status,
				ProgressPercent = progressPercent,
				LastSupportRequestDateTime = contactSupportSender.LastSupportRequestDateTime,
				LastSupportRequestID = contactSupportSender.LastSupportRequestID
			};
		}

		/// <summary>
		/// Delete handler for <see cref="ContactSupport" />
		/// </summary>
		/// <param name="request">Request</param>
		/// <returns>Response</returns>
		protected override ContactSupportResponse ProcessDelete(ContactSupport request)
		{
			var contactSupportSender = Util.IfValid(WebService.Instance.ContactSupportSender);
			// Cancelling only sets a flag, and only while a request is in progress; otherwise
			// DELETE just returns the current status.
			if (contactSupportSender.Status == ContactSupportStatus.InProgress)
			{
				contactSupportSender.ProgressState.Cancelled = true;
			}

			return ProcessGet(request);
		}

		/// <summary>
		/// Routable service helper
		/// </summary>
		public class Helper : HelperBase
		{
			/// <summary>
			/// Is the caching feature enabled?
			/// </summary>
			public override bool CacheIsEnabled { get { return false; } }

			/// <summary>
			/// Gets the key fields for the request for use generating the <see cref="RestServiceCache" />.
			/// </summary>
			/// <param name="request">Request</param>
			/// <returns>Keys</returns>
			protected override System.Collections.Generic.IEnumerable<string> GetKeyFields(ContactSupport request)
			{
				return CollectKeys(request.MachineId);
			}
		}
	}
}
