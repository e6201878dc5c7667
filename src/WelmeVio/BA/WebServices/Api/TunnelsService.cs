/*
 * Lists the current reverse TCP tunnels as Tunnel objects. ProcessGet reads them from the shared
 * WebService and maps each one through TunnelService.MkTunnel, so every entry carries its own
 * delete link.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using System.Data;
using WelmeVio.Data;
using WelmeVio.BA.Core;
using WelmeVio.BA.WebServices;
using ServiceStack.Api.Swagger;

using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	[Authenticate]
	[Route("/tunnels", "GET", Summary="Get tunnels", Notes="Get list of current reverse TCP tunnels from this site to multi-site managers")]
	public class Tunnels : IReturn<TunnelsResponse>
	{
	}
	
	public class TunnelsResponse : IHasResponseStatus
	{
		public List<Tunnel> Tunnels {get; set; }
		public ResponseStatus ResponseStatus { get; set; }
	}

	public class TunnelsService :
		RestServiceBase<Tunnels, TunnelsResponse>
	{
		protected override RestServiceBase<Tunnels, TunnelsResponse>.HelperBase RestServiceHelper
		{
			get
			{
				return new Helper();
			}
		}
		/// <summary>
		/// Order follows ListTunnels; the response's ResponseStatus is left unset on success.
		/// </summary>
		protected override TunnelsResponse ProcessGet(Tunnels request)
		{
			var service = WelmeVio.BA.WebServices.WebService.Instance;
			
			return new TunnelsResponse
			{
				Tunnels = service.ListTunnels().Select(TunnelService.MkTunnel).ToList()
			};
		}
		
		public class Helper
			: WelmeVio.WebServices.RestServiceBase<Tunnels, TunnelsResponse>.HelperBase
		{
			/// <summary>
			/// The request has no fields, so there are no key fields to collect.
			/// </summary>
			protected override IEnumerable<string> GetKeyFields (Tunnels request)
			{
				return CollectKeys();
			}
		}
	}
}
