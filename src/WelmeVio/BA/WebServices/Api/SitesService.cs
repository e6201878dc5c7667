/*
 * Serves the list of sites the logged-in user may see, or the list of provisional sites.
 * ProcessGet decides which list to return from the request path. It checks superuser status and
 * per-site permission through the shared WebService instance. Each entry is built with
 * SiteService.MkSite, and a link for creating a new site goes with the list. Helper supplies the
 * cache settings for the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using WelmeVio.BA.WebServices;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
	public class SitesService : WelmeVio.WebServices.RestServiceBase<Sites, SitesResponse>
	{
		protected override RestServiceBase<Sites, SitesResponse>.HelperBase RestServiceHelper
		{
			get
			{
				return new Helper ();
			}
		}

		#region implemented abstract members of RestServiceBase

		protected override SitesResponse ProcessGet (Sites request)
		{
			var webService = WebService.Instance;

			var sl = new List<Site>();
			
			// Which sites is the user allowed to see?
			Link newlink = null;
			var session = this.GetSession ();
			var user = session.UserName;
			var su = webService.IsSuperuser (user);
			
			// Requests whose path contains "provisionalsites" take this branch; every other path
			// lists registered sites.
			if (this.Request.PathInfo.Contains ("provisionalsites"))
			{
				if (su) 
				{
					// Only superusers get provisional sites. Other users get an empty list, but
					// they still get the link for creating a new provisional site.
					sl = (from s in webService.ListProvisionalSites () orderby s.SiteName.Get
					select SiteService.MkSite (s)).ToList ();
				}
				newlink = ProvisionalSiteService.NewSiteLink ();
			} 
			else
			{
				// Ping blocks until every site has been pinged, so the list built below reflects
				// the results.
				if (request.Ping)
					webService.PingAllSites ().Wait();
			
				// Superusers see every site. Other users see only the sites where
				// HasSitePermission passes for the site id as a string. In both cases the list is
				// ordered by site name.
				sl = (from s in webService.ListSites (true) where (su || webService.HasSitePermission (user, s.SiteId.ToString()))
						orderby s.SiteName.Get
						select SiteService.MkSite (s)).ToList ();
						
				newlink = SiteService.NewSiteLink ();
			}
			
			return new SitesResponse 
			{ 
					Sites = sl,
					NewSiteLink = newlink 
			};
		}
		#endregion
		
		public class Helper
			: WelmeVio.WebServices.RestServiceBase<Sites, SitesResponse>.HelperBase
		{
			protected override IEnumerable<string> GetKeyFields (Sites request)
			{
				// No key fields come from the request, so Ping and non-Ping requests share the
				// same key fields.
				return CollectKeys();
			}
			
			public override WelmeVio.Functional.Maybe<DateTime> LastModified(Sites request, bool forResponse)
			{
				// With Ping set, the request-side check gets no timestamp. The response side still
				// reports AllSitesLastModified.
				if (request.Ping && !forResponse)
					return WelmeVio.Functional.Maybe<DateTime>.Nothing;
				else
					return WebService.Instance.AllSitesLastModified;
			}
			
			public override TimeSpan? CacheExpiryTimeSpan(Sites request)
			{
				return CacheExpiry.VeryShort;
			}

		}
	}
}
