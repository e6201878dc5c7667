/*
 * Defines a REST endpoint for provisional machines: POST adds one through the shared WebService
 * instance, and DELETE approves or rejects one. On a standalone instance, DELETE is passed on to
 * the machine's own site through that site's REST client. When the remote reply gives a response,
 * a background ping of the site and a routing-table rebuild follow. In every other case the
 * approve or reject runs locally, and a false result becomes a 404.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WelmeVio.Functional;
using WelmeVio.Functional.Async;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	[Route("/provisionalmachines", verbs: "POST", Summary = "Add a new provisional machine", Notes = "Add a new provisional machine to a site controller")]
	[Route("/provisionalmachines/{SiteId}/{MachineId}", verbs: "DELETE", Summary = "Reject or approve a provisional machine", Notes = "Depending on value of ApproveMachine will either approve or reject a provisional machine")]
	[Authenticate(applyTo: ApplyTo.All & ~ApplyTo.Post)]
	public class ProvisionalMachine : MachineBase, IReturn<ProvisionalMachineResponse>
	{
		[ApiMember(Description = "Approve or reject the machine?", DataType = "boolean", ParameterType = "query", IsRequired = true, Verb = "DELETE")]
		public bool ApproveMachine { get; set; }
	}

	public class ProvisionalMachineResponse : IHasResponseStatus
	{
		[ResponseStatusDescription] public ResponseStatus ResponseStatus { get; set; }
	}

	public class ProvisionalMachineService : RestServiceBase<ProvisionalMachine, ProvisionalMachineResponse>
	{
		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}


		protected override ProvisionalMachineResponse ProcessPost(ProvisionalMachine request)
		{
			var service = WebService.Instance;
			// A standalone instance refuses POST with 400 before any MachineInfo is built or
			// stored.
			if (service.IsStandalone)
			{
				throw new HttpError(HttpStatusCode.BadRequest, "Connection to MultiSite Manager not allowed");
			}
			var minfo = new MachineInfo(request);
			service.AddProvisionalMachine(minfo);
			return new ProvisionalMachineResponse();
		}


		protected override ProvisionalMachineResponse ProcessDelete(ProvisionalMachine request)
		{
			var service = WebService.Instance;
			var mid = MachineId.FromMachine(request);
			try
			{
				// Only the first site id parsed from the request is used, or the default if none
				// parses.
				var sid = SiteId.TryFromMachine(request).FirstOrDefault();
				SiteInfo sinfo = null;
				if (service.IsStandalone)
				{
					sinfo = service.LookupSite(sid).FirstOrDefault();
					if (sinfo == null)
					{
						throw new HttpError(HttpStatusCode.NotFound, "Site for the provisional machine is not found.");
					}
					// The request sent on repeats this route and query, so the remote site handles
					// it with this same DELETE logic.
					var delRequest = string.Format("/provisionalmachines/{0}/{1}?ApproveMachine={2}", sid.ToString(), mid.ToString(), request.ApproveMachine.ToString());
					var response = sinfo.GetRestClient().Delete<ProvisionalMachineResponse>(delRequest);
					var dto = response.Result.ToResponseDto<ProvisionalMachineResponse>();
					// If the remote reply gives no dto, control falls through to the local approve
					// or reject below.
					if (dto != null)
					{
						// NOTE: 
						//	 - dto is current a result from Delete<ProvisionalMachine> which we don't care about.
						//	 - we don't care about the result of PingSiteOfMachine as well as we just need the result from
						//		the request to the remote site
						var willPingMachine = service.PingSiteOfMachine(mid).Then(service.RebuildRoutingTable);
						willPingMachine.IgnoreExceptions();
						return dto;
					}
				}
				else
				{
					sinfo = service.SiteInfo.FirstOrDefault();
					// A non-standalone instance only accepts requests naming its own site.
					if (sinfo == null || sid != sinfo.SiteId)
					{
						throw new HttpError(HttpStatusCode.NotFound, "Site for the provisional machine is not found.");
					}
				}
			}
			catch (System.AggregateException ex)
			{
				// Flattening unwraps nested AggregateExceptions, so the first inner error, such as
				// an HttpError from the remote call, is thrown by itself.
				throw ex.Flatten().InnerException;
			}

			// If the above failed, or if we are at the final site.
			bool succ = request.ApproveMachine ? service.ApproveProvisionalMachine(mid) : service.RejectProvisionalMachine(mid);
			if (succ)
			{
				return new ProvisionalMachineResponse();
			}
			else
			{
				throw new HttpError(HttpStatusCode.NotFound, "Provisional machine not found");
			}
		}

		#region helpers

		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(ProvisionalMachine request)
			{
				// Key fields come from CollectKeys and do not depend on the request.
				return CollectKeys();
			}
		}

		#endregion

		#region service functions

		/// <summary>
		/// Builds the POST link from an empty request, pointing at the add endpoint.
		/// </summary>
		public static Link NewProvisionalMachineLink()
		{
			return new ProvisionalMachine().GetLink("POST");
		}

		#endregion
	}
}
