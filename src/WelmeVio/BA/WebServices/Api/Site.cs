using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// What a site is over the wire: its controller machine's address and credentials, the site's
	/// name, gateway and the public key of its tunnel.
	/// </summary>
	public class SiteBase : IHasSiteId, IHasSiteName
	{
		[ApiMember(Description = "Site ID", DataType = "string", ParameterType = "path", IsRequired = false)]
		public string SiteId { get; set; }
		[ApiMember(Description = "Site name", DataType = "string", IsRequired = false)]
		public string SiteName { get; set; }
		[Description("Site controller's machine name")]
		public string MachineName { get; set; }
		[Description("Connect to the site controller with HTTPS")]
		public bool UseHttps { get; set; }
		[Description("Site controller's host name")]
		public string Hostname { get; set; }
		[Description("Site controller's port")]
		public int Port { get; set; }
		[Description("User name on the site controller")]
		public string UserName { get; set; }
		[Description("Password on the site controller")]
		public string Password { get; set; }
		[Description("Comment")]
		public string Comment { get; set; }
		[Description("Gateway")]
		public string Gateway { get; set; }
		[Description("Public RSA key (XML) of the site's tunnel")]
		public string TunnelPublicKey { get; set; }
	}

	[Route("/sites", Summary = "Add a new site", Notes = "Add a new site to this MultiSite Manager node", Verbs = "POST")]
	[Route("/sites/{SiteId}", Summary = "Get site details", Verbs = "GET")]
	[Route("/sites/{SiteId}", Summary = "Update site details", Verbs = "PUT")]
	[Route("/sites/{SiteId}", Summary = "Remove site", Verbs = "DELETE")]
	[ApiResponse(HttpStatusCode.NotFound, "Site not found")]
	[Authenticate(ApplyTo.All & ~ApplyTo.Post)]
	public class Site : SiteBase, IReturn<SiteResponse>
	{
	}

	public class SiteResponse : IHasResponseStatus
	{
		[Description("Site details")]
		public Site Site { get; set; }
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

	[Route("/sites", Summary = "List sites", Notes = "Sites the calling user may see", Verbs = "GET")]
	[Route("/provisionalsites", Summary = "List provisional sites", Notes = "Only a superuser gets them", Verbs = "GET")]
	[Authenticate]
	public class Sites : IReturn<SitesResponse>
	{
		[ApiMember(Description = "Ping every site before listing", DataType = "boolean", ParameterType = "query", IsRequired = false)]
		public bool Ping { get; set; }
	}

	public class SitesResponse : IHasResponseStatus
	{
		[Description("Sites")]
		public List<Site> Sites { get; set; }
		[Description("Link to add a new site")]
		public Link NewSiteLink { get; set; }
		[ResponseStatusDescription]
		public ResponseStatus ResponseStatus { get; set; }
	}

	/// <summary>One site of this MultiSite Manager: read, add, update and remove it.</summary>
	public class SiteService : RestServiceBase<Site, SiteResponse>
	{
		public static Link NewSiteLink()
		{
			return new Site().GetLink("POST");
		}

		public static Site MkSite(SiteInfo info)
		{
			MachineInfo machine = info.MachineInfo;
			return new Site
			{
				SiteId = info.SiteId.ToString(),
				SiteName = info.SiteName,
				MachineName = machine.MachineName,
				UseHttps = machine.UseHttps,
				Hostname = machine.Hostname,
				Port = machine.Port,
				UserName = machine.UserName,
				Password = machine.Password,
				Comment = machine.Comment,
				Gateway = info.Gateway,
				TunnelPublicKey = info.TunnelPublicKey,
			};
		}

		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}

		private static SiteInfo Find(Site request)
		{
			foreach (var info in WebService.Instance.LookupSite(SiteId.FromSite(request)))
			{
				return info;
			}
			throw new HttpError(HttpStatusCode.NotFound, "Site not found");
		}

		protected override SiteResponse ProcessGet(Site request)
		{
			return new SiteResponse { Site = MkSite(Find(request)) };
		}

		protected override SiteResponse ProcessPost(Site request)
		{
			var service = WebService.Instance;
			var info = new SiteInfo(request);
			if (service.HasSite(info.SiteId, false))
			{
				throw new HttpError(HttpStatusCode.Conflict, "Site already exists");
			}
			service.AddSite(info);
			return new SiteResponse { Site = MkSite(info) };
		}

		protected override SiteResponse ProcessPut(Site request)
		{
			Find(request);
			foreach (var updated in WebService.Instance.UpdateSite(new SiteInfo(request)))
			{
				return new SiteResponse { Site = MkSite(updated) };
			}
			throw new HttpError(HttpStatusCode.NotFound, "Site not found");
		}

		protected override SiteResponse ProcessDelete(Site request)
		{
			Find(request);
			WebService.Instance.RemoveSite(SiteId.FromSite(request));
			return new SiteResponse();
		}

		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(Site request)
			{
				return CollectKeys(request.SiteId);
			}
		}
	}
}
