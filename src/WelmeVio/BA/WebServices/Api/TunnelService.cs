/*
 * Manages reverse TCP tunnels from this site to multi-site managers. PUT with a hostname registers
 * this site, or only this machine, with the remote manager through an AsyncRestClient. It sends a
 * fresh tunnel public key. The tunnel is then added locally only if the TLS certificate check
 * raised no errors; otherwise the errors and the offending certificate are returned so the caller
 * can retry with ThumbprintToAllow. PUT and DELETE without a hostname act on the tunnel that the
 * incoming connection arrived through, found by its remote endpoint. MkTunnel and the link helpers
 * turn stored TunnelInfo back into request objects for listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;
using System.ComponentModel;
using WelmeVio.BA.WebServices;
using System.Threading.Tasks;
using System.Net;
using WelmeVio.BA.Core;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using WelmeVio.Functional;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using ServiceStack.Api.Swagger;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Functional.Async;
using ServiceStack.WebHost.Endpoints.Extensions;

using sc = ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
	/// <summary>
	/// One request type serves four routes. On the "current" routes Hostname is not bound and stays
	/// empty, which is how ProcessPut and ProcessDelete tell them apart.
	/// </summary>
	[Authenticate]
	[Route("/tunnels/{Hostname}/{Port}", "PUT", Summary="Add new tunnel", Notes="Add new reverse TCP tunnel from this site to a multi-site manager")]
	[Route("/tunnels/current", "PUT", Summary="Modify a tunnel", Notes="Add new reverse TCP tunnel from this site to a multi-site manager")]
	[Route("/tunnels/{Hostname}/{Port}", "DELETE", Summary="Remove tunnel", Notes="Remove a reverse TCP tunnel.")]
	[Route("/tunnels/current", "DELETE", Summary="Remove current tunnel", Notes="Tries to remove the tunnel that the incoming connection is using, if possible.")]
	public class Tunnel : IReturn<TunnelResponse>
	{
		[ApiMember(Description="Hostname of the multi-site manager to connect to", ParameterType="path", DataType="string", IsRequired=true)]
		[Description("Hostname of the multi-site manager")]
		public string Hostname { get; set; }
		
		[Description("Public port of the multi-site manager")]
		[ApiMember(Description="Public port of the multi-site manager for HTTP and tunnel", ParameterType="path", DataType="int", IsRequired=true)]
		public int Port { get; set; }
		
		[ApiMember(Description="Does the multi-site manager use HTTPS?", ParameterType="body", DataType="boolean", IsRequired=true)]
		[Description("Does the multi-site manager use HTTPS?")]
		public bool UseHttps { get; set; }
		
		/// <summary>
		/// True registers only this machine (registerMachine); false registers the whole site
		/// (registerSite).
		/// </summary>
		[ApiMember(Description="Is this tunnel for a single machine or for a site?", ParameterType="Body", DataType="boolean", IsRequired=false)]
		public bool MachineOnly { get; set; }

		/// <summary>
		/// Only read when MachineOnly is set, or when updating the current tunnel. It chooses the
		/// provisional-machine endpoint and is stored on the tunnel.
		/// </summary>
		[ApiMember(Description="Is this tunnel for adding machine to the list of provisional machines?", ParameterType="Body", DataType="boolean", IsRequired=false)]
		public bool ProvisionalMachine { get; set; }

		[ApiMember(Description="Username of the multi-site manager", ParameterType="body", DataType="string", IsRequired=false)]
		public string Username { get; set; }

		[ApiMember(Description="Password of the multi-site manager", ParameterType="body", DataType="string", IsRequired=false)]
		public string Password { get; set; }

		[ApiMember(Description="Name to use for the site", ParameterType="body", DataType="string", Verb="PUT", IsRequired=false)]
		public string SiteName { get; set; }
		
		
		[ApiMember(Description="Comment for machine", ParameterType="body", DataType="string", Verb="PUT", IsRequired=false)]
		public string Comment { get; set; }
		
		[Description("Link to delete this tunnel")]
		public Link DeleteLink { get; set; }
		
		/// <summary>
		/// A certificate with exactly this thumbprint is accepted even when validation reports
		/// errors. The comparison is a plain string equality, so case and spacing must match
		/// X509Certificate2.Thumbprint.
		/// </summary>
		[ApiMember(Description="Allow certificate (X509Certificate2) with the specified thumbprint, even if it can't be validated", ParameterType="body", DataType="string", Verb="PUT", IsRequired=false)]
        public string ThumbprintToAllow { get; set; }
		
	}
	
	/// <summary>
	/// SslPolicyErrors is None on success. When it is not None, Certificate holds the rejected
	/// server certificate if one was seen.
	/// </summary>
	public class TunnelResponse : IHasResponseStatus
	{
		[ResponseStatusDescription]
		public sc.ResponseStatus ResponseStatus { get; set; }
		
		/// <summary>
		/// Sent as the integer value of the SslPolicyErrors flags enum, so several errors can be
		/// combined.
		/// </summary>
		[ApiAllowableValues("SslPolicyErrors", typeof(SslPolicyErrors))]
		public int SslPolicyErrors { get; set; }
		
		public Certificate Certificate { get; set; }
	}

	
	public class TunnelService :
		RestServiceBase<Tunnel, TunnelResponse>
	{
		protected override RestServiceBase<Tunnel, TunnelResponse>.HelperBase RestServiceHelper
		{
			get
			{
				return new Helper();
			}
		}
		
		private static AsyncRestClient getRestClient(Tunnel request)
		{
			return new AsyncRestClient((request.UseHttps ? "https://" : "http://") + request.Hostname + ":" + request.Port.ToString()
			                      , request.Username, request.Password);
		}
		
		/// <summary>
		/// Posts this site's details to the remote manager and reports the certificate outcome
		/// through the out parameters. A new TunnelInfo is created from the request here, and its
		/// RSA key's public half is what the manager receives.
		/// </summary>
		private void registerSite(Tunnel request, out SslPolicyErrors sslPolicyErrors, out Certificate certificate, out TunnelInfo tunnelInfo)
		{
			var service = WebService.Instance;
			tunnelInfo = new TunnelInfo(request);
			var client = getRestClient(request);
				
			// Starts from the service's current site info. The name, hostname, password and tunnel
			// key are overwritten below before posting.
			var site = SiteService.MkSite(Util.IfValid(service.SiteInfo));

			
			// Hackish: update the service's site name!
			if (! string.IsNullOrEmpty(request.SiteName))
			{
				// A supplied SiteName renames both the posted site and the local web service,
				// before the remote call runs.
				site.SiteName = request.SiteName;
				WebService.Instance.SiteName = request.SiteName;
			}

			site.Hostname = service.MachineName;
			site.Password = service.Password;
			// ToXmlString(false) exports only the public RSA parameters; the private key stays in
			// tunnelInfo.
			site.TunnelPublicKey = tunnelInfo.RsaKey.ToXmlString(false);
			
			SslPolicyErrors errors = SslPolicyErrors.None;
			Certificate faultyCertificate = null;
			
			// Validation callback that writes into the locals above, which are read after the
			// request finishes. A thumbprint match returns early, so errors stays None and the
			// tunnel is accepted.
			RemoteCertificateValidationCallback validationCb =
			                  delegate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errs)
			                  {
			                    var x509 = cert as X509Certificate2;
			                    if (x509 != null)
			                    {
			                    	if (! string.IsNullOrEmpty(request.ThumbprintToAllow)
			                    	    && request.ThumbprintToAllow == x509.Thumbprint)
			                    	{
			                    		return true;
			                    	}
			                    	
			                    	// Any non-matching X509Certificate2 is recorded, even one that
			                    	// turns out valid. ProcessPut only returns it when errors is
			                    	// not None.
			                    	faultyCertificate = new Certificate(CertificatesService.MkCertificate(x509));
			                    }

			                    // The last callback call wins, so errors reflects the most recent
			                    // certificate check.
			                    errors = errs;
			                    return errs == SslPolicyErrors.None;
			                  };

			// The custom validator applies only inside this using block, so the whole post,
			// including the Wait, must stay inside it.
			using (var scope = new ServerCertificateValidationScope(null, validationCb))
			{
				// When both Username and Password are given, the site is posted to the full sites
				// endpoint. Otherwise it goes to the provisional-sites endpoint.
				Task tup = !string.IsNullOrEmpty(request.Username) && !string.IsNullOrEmpty(request.Password) 
					? (Task)client.Post<SiteResponse>(SiteService.NewSiteLink().Uri, site)
					: client.Post<ProvisionalSiteResponse>(ProvisionalSiteService.NewSiteLink().Uri, site);
				
				try
				{
					tup.Wait();
					
				}
				catch (AggregateException ae)
				{
					// A failure that comes with certificate errors is not rethrown, so the caller
					// can return the errors and certificate instead. Any other failure is rethrown
					// as its first inner exception.
					if (errors == SslPolicyErrors.None)
						throw ae.Flatten().InnerException;
				}
				
				sslPolicyErrors = errors;
				certificate = faultyCertificate; 
			}

		}
		
		/// <summary>
		/// Same flow as registerSite, but posts this machine's details. A non-empty Comment
		/// replaces the machine's comment, and no local state is renamed.
		/// </summary>
		private void registerMachine(Tunnel request, out SslPolicyErrors sslPolicyErrors, out Certificate certificate, out TunnelInfo tunnelInfo)
		{
			var service = WebService.Instance;
			tunnelInfo = new TunnelInfo(request);
			var client = getRestClient(request);
				
			var machine = MachineService.MkMachine(Util.IfValid(service.MachineInfo));

			if (! string.IsNullOrEmpty(request.Comment))
			{
				machine.Comment = request.Comment;
			}

			machine.Hostname = service.MachineName;
			machine.Password = service.Password;
			machine.TunnelPublicKey = tunnelInfo.RsaKey.ToXmlString(false);
			
			SslPolicyErrors errors = SslPolicyErrors.None;
			Certificate faultyCertificate = null;
			
			RemoteCertificateValidationCallback validationCb =
			                  delegate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errs)
			                  {
			                    var x509 = cert as X509Certificate2;
			                    if (x509 != null)
			                    {
			                    	if (! string.IsNullOrEmpty(request.ThumbprintToAllow)
			                    	    && request.ThumbprintToAllow == x509.Thumbprint)
			                    	{
			                    		return true;
			                    	}
			                    	
			                    	faultyCertificate = new Certificate(CertificatesService.MkCertificate(x509));
			                    }

			                    errors = errs;
			                    return errs == SslPolicyErrors.None;
			                  };

			using (var scope = new ServerCertificateValidationScope(null, validationCb))
			{
				// ProvisionalMachine chooses between the provisional-machine endpoint and the
				// regular machine endpoint; credentials do not affect the choice.
				Task tup = !request.ProvisionalMachine 
					? (Task)client.Post<MachineResponse>(MachineService.NewMachineLink().Uri, machine)
					: client.Post<ProvisionalMachineResponse>(ProvisionalMachineService.NewProvisionalMachineLink().Uri, machine);
				
				try
				{
					tup.Wait();
				}
				catch (AggregateException ae)
				{
					if (errors == SslPolicyErrors.None)
						throw ae.Flatten().InnerException;
				}
				
				sslPolicyErrors = errors;
				certificate = faultyCertificate;
			}

		}
		
		
		/// <summary>
		/// Handles both PUT routes. The "current" form updates only the provisional flag of an
		/// existing tunnel. The hostname form registers with the remote manager and may add a
		/// tunnel.
		/// </summary>
		protected override TunnelResponse ProcessPut(Tunnel request)
		{
			
			// An empty Hostname means the "/tunnels/current" route, so the tunnel is looked up
			// from the caller's remote endpoint.
			if (string.IsNullOrEmpty (request.Hostname))
			{
				var service = WebService.Instance;
				var h = ((HttpListenerRequestWrapper)Request).Request.RemoteEndPoint;
				
				// Only the first matching tunnel is replaced. With no match the loop falls through
				// to a 404.
				foreach (var ti in service.LookupTunnelFromEndPoint(h))
				{
					service.ReplaceTunnel(ti, ti.UpdateProvisionalStatus(request.ProvisionalMachine));
					return new TunnelResponse {};
				}
				throw new HttpError(HttpStatusCode.NotFound, "Could not find current tunnel");
			}

			var sslPolicyErrors = SslPolicyErrors.None;
			var certificate = default(Certificate);
			var tunnelInfo = default(TunnelInfo);
			
			// registerMachine and registerSite both fill all three out values, or throw.
			if (request.MachineOnly)
				registerMachine(request, out sslPolicyErrors, out certificate, out tunnelInfo);
			else
				registerSite(request, out sslPolicyErrors, out certificate, out tunnelInfo);
			
			// The tunnel is stored only after a clean certificate check, so a rejected certificate
			// leaves no tunnel behind.
			if (sslPolicyErrors == SslPolicyErrors.None)
				WebService.Instance.AddTunnel(tunnelInfo);
			
			// The certificate goes back only alongside errors. ResponseStatus is always built from
			// the errors' string form, "None" on success.
			var returnCertificate = certificate != null && sslPolicyErrors != SslPolicyErrors.None;
			
			return new TunnelResponse
			{
				SslPolicyErrors = (int)sslPolicyErrors,
				Certificate = returnCertificate ? certificate : null,
				ResponseStatus = new ResponseStatus(sslPolicyErrors.ToString())
			};
		}
		

		/// <summary>
		/// With no Hostname, removes the tunnel this request came through; otherwise removes the
		/// tunnel matching hostname and port.
		/// </summary>
		protected override TunnelResponse ProcessDelete(Tunnel request)
		{
			WebService service = WebService.Instance;
			
			if (string.IsNullOrEmpty (request.Hostname))
			{
				var h = ((HttpListenerRequestWrapper)Request).Request.RemoteEndPoint;
				foreach (var ti in service.LookupTunnelFromEndPoint(h))
				{
					
					// Removal is deferred five seconds and runs in the background, so this method
					// returns before the caller's own tunnel goes away. Exceptions from the
					// deferred removal are ignored.
					WelmeVio.Functional.Async.Async.IgnoreExceptions(WelmeVio.Functional.Async.Async.TaskDelay(TimeSpan.FromSeconds(5))
					                       .Then (() => service.RemoveTunnel (ti)));
					
					return new TunnelResponse {};
				}
				
				throw new HttpError(HttpStatusCode.NotFound, "Could not find current tunnel");
			} 
			
			
			// The TunnelInfo built from the request is a fallback. If LookupTunnelInfo yields
			// matches, the last one replaces it.
			var tunnelInfo = new TunnelInfo(request);
			foreach (var ti in service.LookupTunnelInfo(tunnelInfo))
			{
				tunnelInfo = ti;
			}

			// Runs whether or not a stored tunnel matched, using the request-built TunnelInfo when
			// none did.
			service.RemoveTunnel(tunnelInfo);
			return new TunnelResponse {};
		}

		
		#region Links
		public static Link DeleteTunnelLink(Tunnel request)
		{
			return request.GetLink("DELETE");
		}
		
		public static Link DeleteCurrentTunnelLink()
		{
			return new Tunnel().GetLink("DELETE");
		}
		
		/// <summary>
		/// Converts stored tunnel state into the public Tunnel shape, with a DELETE link built from
		/// its hostname and port. Credentials, site name, comment and thumbprint are left unset.
		/// </summary>
		internal static Tunnel MkTunnel(TunnelInfo ti)
		{
			var t = new Tunnel 
			{ 
				Hostname = ti.Hostname,
				Port = ti.Port,
				UseHttps = ti.UseHttps,
				MachineOnly = ti.IsMachineTunnel,
				ProvisionalMachine = ti.IsProvisional
			};
			
			t.DeleteLink = DeleteTunnelLink(t);
			
			return t;
		}
		
		#endregion
		
		public class Helper
			: WelmeVio.WebServices.RestServiceBase<Tunnel, TunnelResponse>.HelperBase
		{
			/// <summary>
			/// Hostname and port identify a tunnel. MachineOnly and the other body fields do not
			/// affect the key.
			/// </summary>
			protected override IEnumerable<string> GetKeyFields (Tunnel request)
			{
				return CollectKeys(request.Hostname, request.Port);
			}
		}

	}

}
