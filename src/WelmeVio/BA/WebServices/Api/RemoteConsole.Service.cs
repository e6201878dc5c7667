/*
 * Serves GET requests for a remote console connection to a machine and answers only callers on the
 * local host. ProcessGet resolves the session's account, then looks up the machine first locally
 * and then across sites, which picks the REST client and gateway. MakeResponse asks that client
 * for the machine's system info to decide whether RemoteApp is used. MakeRemoteConsoleInfo then
 * fills a RemoteConsoleInfo whose host and port come from the incoming Host header. The RDP text
 * it produces is returned as the response's file contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Logging;
using WelmeVio.Functional.Async;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	public class RemoteConsoleService : RestServiceBase<RemoteConsole, RemoteConsoleResponse>
	{
		#region service functions

		/// <summary>
		/// Only MachineId is set before the GET link is built.
		/// </summary>
		public static Link Link(string machineId) { return new RemoteConsole { MachineId = machineId }.GetLink("GET"); }

		#endregion

		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}

		private RemoteConsoleResponse MakeResponse(AsyncRestClient client, MachineInfo machineInfo, RemoteConsole request, string gateway, Id<AccountInfo> accountId)
		{
			// These defaults stand when the system info list is empty, so the machine is treated
			// as a server and RemoteApp is used.
			var remoteMachineIsServer = true;
			var remoteMachineOSIsNewerThanWS2012 = false;
			var getMachine = client.Get<SystemInfoResponse>(SystemInfoService.Link((MachineId)machineInfo.MachineId).Uri);
			try
			{
				getMachine.Wait();
				// If Response holds several entries, the last one sets both flags.
				foreach (var sir in getMachine.Result.Response)
				{
					remoteMachineIsServer = sir.IsServer;
					remoteMachineOSIsNewerThanWS2012 = sir.MajorVersion >= 10;
				}
			}
			catch (AggregateException ex)
			{
				EventLog.AlternateLog("RemoteConsole", String.Format("Error fetching remote machine info from {0}. Exception: {1}", SystemInfoService.Link((MachineId)machineInfo.MachineId).Uri, ex.Flatten().InnerException.ToString()));
				// After the URI and error are logged, any fetch failure becomes a 404 carrying the
				// first inner exception.
				throw new HttpError(HttpStatusCode.NotFound, ex.Flatten().InnerException);
			}
			
			// Use RemoteApp if the machine is a Windows Server or the OS version is higher than WS2012.
			var useRemoteApp = remoteMachineIsServer || remoteMachineOSIsNewerThanWS2012;

			// A desktop with major version 10 has IsServer false but passes the version test, so
			// RemoteApp is still used; only a non-server below 10 turns it off.
			RemoteConsoleInfo rci = MakeRemoteConsoleInfo(machineInfo, useRemoteApp, request.JobToEdit, gateway, accountId);
			EventLog.AlternateLog("RemoteConsole", String.Format("Using Remote Console Info: {0}", rci.ToString()));
			var response = new RemoteConsoleResponse()
			{
				RemoteConsole = request,
				BaRemoteFileContents = rci.SaveToRDP()            // generate .bar file content and assign to client to send off
			};

			// Empty content is only logged, and the response is returned either way.
			if (response.BaRemoteFileContents.Length > 0)
			{
				EventLog.AlternateLog("RemoteConsole", "Generated RDP content");
				return response;
			}
			EventLog.AlternateLog("RemoteConsole", "Error - generated empty RDP content");
			return response;
		}

		protected sealed override RemoteConsoleResponse ProcessGet(RemoteConsole request)
		{
			var service = WebService.Instance;

			// Make sure the server accept only if request coming from IDM
			if (!IsRequestFromLocalhost(GetRequestRemoteAddress()))
			{
				// The request is rejected here, before any session or machine lookup.
				throw new HttpError(HttpStatusCode.BadRequest, "Forbidden");
			}

			var mid = request.GetMachineId();
			var service1 = WebService.Instance;
			// The account is found by the session user's name, and its id goes into the console
			// info.
			var username = this.GetSession().UserName;
			var account = service1.LookupAccount(username).FirstOrDefault();
			if (account == null)
			{
				EventLog.AlternateLog("RemoteConsole", String.Format("Account with username {0} not found", username));
				throw new HttpError(HttpStatusCode.NotFound, "account not found");
			}
			var accountId = account.Id;

			// Returns on the first local match, using the machine's own client and no gateway.
			foreach (var minfo in service.LookupMachine(mid))
			{
				return MakeResponse(minfo.GetRestClient(), minfo, request, string.Empty, accountId);
			}

			// Reached only when there is no local match. Each WAN result pairs a machine with its
			// site, and the site's client is used.
			foreach (var minfoAndSiteInfo in service.LookupMachineForWAN(mid))
			{
				var minfo = minfoAndSiteInfo.Item1;
				var sinfo = minfoAndSiteInfo.Item2;
				// A gateway is set only when the site is not this site.
				var gateway = (sinfo.SiteId.IsThisSite()) ? string.Empty : sinfo.Gateway.Get;
				return MakeResponse(sinfo.GetRestClient(), minfo, request, gateway, accountId);
			}
			EventLog.AlternateLog("RemoteConsole", String.Format("Machine with ID {0} not found", mid.ToString()));
			throw new HttpError(HttpStatusCode.NotFound, "machine not found");
		}

		// The .rdp.bar file needs hostname:port.
		// i.e. 203.0.113.10:80
		private static string GetUrlHostNameAndPort(IHttpRequest httpReq)
		{
			// A Host header that already holds a colon is used as it is, for example host:8080.
			// Otherwise the default HTTPS or HTTP port is appended, giving host:443 or host:80.
			var host = httpReq.Headers[HttpHeaders.Host];
			if (host.Contains(":"))
			{
				return host;
			}

			var port = WebService.Instance.UseHttps ? 443 : 80;
			return host + ":" + port.ToString();
		}

		private RemoteConsoleInfo MakeRemoteConsoleInfo(MachineInfo info, bool supportsRemoteApp, string jobToEdit, string gateway, Id<AccountInfo> accountId)
		{
			// UserName is the machine name followed by a backslash and Administrator, for example
			// SRV1\Administrator.
			return new RemoteConsoleInfo()
			{
				Hostname = GetUrlHostNameAndPort(this.Request),
				MachineId = (string)info.MachineId.Get,
				SupportsRemoteApp = supportsRemoteApp,
				AccountId = accountId,
				UserName = (string)info.MachineName + "\\Administrator",
				MachineName = (string)info.MachineName,
				JobToEdit = jobToEdit
			};
		}

		private string GetRequestRemoteAddress()
		{
			var listenerRequest = this.Request.OriginalRequest as HttpListenerRequest;
			if (listenerRequest != null && listenerRequest.RemoteEndPoint != null)
			{
				var address = listenerRequest.RemoteEndPoint.Address;
				return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
			}
			return this.Request.UserHostAddress;
		}

		private bool IsRequestFromLocalhost(string remoteHost)
		{
			System.Net.IPAddress remoteIPAddress;
			// An address that does not parse is treated as not local.
			if (!System.Net.IPAddress.TryParse(remoteHost, out remoteIPAddress))
			{
				return false;
			}

			// If the remote request is from the same machine the BillingEngineWindowsService is running, we are good
			if (System.Net.IPAddress.IsLoopback(remoteIPAddress))
			{
				return true;
			}

			// Now just to make sure the requestor is really from the same machine, additionally check all the local IP(s)
			// of the current machine for the remote request IP address.
			try
			{
				// Resolves this machine's own addresses by host name, and any DNS error is
				// swallowed so the caller counts as not local.
				var findLocalHostIPAddress = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()).ToList();
				if (findLocalHostIPAddress.Contains(remoteIPAddress))
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		#region helpers

		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(RemoteConsole request)
			{
				// Keys on the machine id only.
				return CollectKeys(request.MachineId);
			}

			/// <summary>
			/// Supplies the Cache-Control text used when responses must not be cached.
			/// </summary>
			public override string CacheControlForNoCache
			{
				get { return "must-revalidate, post-check=0, pre-check=0"; }
			}
		}

		#endregion
	}
}
