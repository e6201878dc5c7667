/*
 * Defines the request, response and REST service for provisional sites. A POST is open without
 * authentication and accepted only on a standalone node. It builds a SiteInfo from the request's
 * machine details, gateway, tunnel key and site-scoped notification settings, then maps the result
 * of AddProvisionalSite to an HTTP answer. A DELETE approves or rejects the site by id and reports
 * 404 when the service call returns false.
 */
using System.Collections.Generic;
using System.Net;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	[Route("/provisionalsites", verbs: "POST", Summary = "Provisionally add a new site", Notes = "Provisionally add a new site to this MultiSite Manager node")]
	[Route("/provisionalsites/{SiteId}", verbs: "DELETE", Summary = "Reject or approve a provisional site", Notes = "Depending on value of ApproveSite will either approve or reject a provisional site")]
	[ApiResponse(HttpStatusCode.Conflict, "Site already exists")]
	[Authenticate(applyTo: ApplyTo.All & ~ApplyTo.Post)]
	public class ProvisionalSite : SiteBase, IReturn<ProvisionalSiteResponse>
	{
		/// <summary>
		/// Optional, and false when omitted, so a DELETE without it takes the reject branch.
		/// </summary>
		[ApiMember(Description = "Approve or reject the site?", DataType = "boolean", ParameterType = "query", IsRequired = false, Verb = "DELETE")]
		public bool ApproveSite { get; set; }
	}

	public class ProvisionalSiteResponse : IHasResponseStatus
	{
		[ResponseStatusDescription] public ResponseStatus ResponseStatus { get; set; }
	}

	public class ProvisionalSiteService : RestServiceBase<ProvisionalSite, ProvisionalSiteResponse>
	{
		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}


		protected override ProvisionalSiteResponse ProcessPost(ProvisionalSite request)
		{
			var service = WebService.Instance;
			// Only a standalone node takes sites, and any other node answers 400.
			if (!service.IsStandalone)
			{
				throw new HttpError(HttpStatusCode.BadRequest, "Connection to non-MultiSite Manager not allowed");
			}
			var sgmdr = new MachineInfo(request);
			// Notification settings are scoped to the site and keyed by the site id taken from the
			// request.
			var sgsettings = new EmailNotificationSettings(NotificationScope.site, 0, SiteId.FromSite(request));
			var siteinfo = new SiteInfo(request.SiteName, sgmdr, request.Gateway, sgsettings, request.TunnelPublicKey);
			var response = service.AddProvisionalSite(siteinfo);
			switch (response)
			{
				// A site that is already approved counts as success, so repeating the POST returns
				// the same empty response.
				case WebService.AddProvisionalSiteResult.Success:
				case WebService.AddProvisionalSiteResult.AlreadyApproved:
					return new ProvisionalSiteResponse();
				// Maps to 409, matching the Conflict response declared on the request type.
				case WebService.AddProvisionalSiteResult.TooMany:
					throw new HttpError(HttpStatusCode.Conflict, "Too many provisional sites");
				// Any other result value becomes a 500.
				default:
					throw new HttpError(HttpStatusCode.InternalServerError, "Something weird happened");
			}
		}


		protected override ProvisionalSiteResponse ProcessDelete(ProvisionalSite request)
		{
			var service = WebService.Instance;
			var sid = SiteId.FromSite(request);
			var succ = true;
			if (request.ApproveSite)
			{
				succ = service.ApproveProvisionalSite(sid);
			}
			else
			{
				succ = service.RejectProvisionalSite(sid);
			}

			// A false from either the approve call or the reject call is reported as 404.
			if (succ)
			{
				return new ProvisionalSiteResponse();
			}
			else
			{
				throw new HttpError(HttpStatusCode.NotFound, "Provisional site not found");
			}
		}

		#region helpers

		/// <summary>
		/// Collects no key fields from the request.
		/// </summary>
		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(ProvisionalSite request)
			{
				return CollectKeys();
			}
		}

		#endregion

		#region service functions

		/// <summary>
		/// Builds the POST link from an empty request.
		/// </summary>
		public static Link NewSiteLink() { return new ProvisionalSite().GetLink("POST"); }

		#endregion
	}
}
