/*
 * Answers GET requests for machine lists. ProcessGet takes one of three paths: with site id "all"
 * it merges this site's machines with those of every listed site, tags each with its site id and
 * drops repeated machine ids; with an id naming another site it returns that site's machines;
 * otherwise it lists this site's machines. Each path can ping first and waits for the ping to
 * finish before reading any list. The nested Helper supplies the key fields and last-modified time
 * that the base class obtains through RestServiceHelper.
 */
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

namespace WelmeVio.BA.WebServices.Api
{
	public class MachinesService : RestServiceBase<Machines, MachinesResponse>
	{
		#region service functions

		protected sealed override MachinesResponse ProcessGet(Machines request)
		{
			var service = WebService.Instance;
			const string allow_all_sites = "all";
			var machines = new List<Machine>();
			var provisionalMachines = new List<Machine>();
			if(request.SiteId == allow_all_sites)
			{
				if (request.Ping) service.PingMachinesAndSites().Wait();
				machines.AddRange(service.ListMachines(true)
						   .OrderBy(minfo => minfo.MachineName.Get)
						   .Select(minfo => MachineService.MkMachine(minfo, service.SiteId)));
				provisionalMachines.AddRange(service.ListProvisionalMachines()
									.OrderBy(minfo => minfo.MachineName.Get)
									.Select(minfo => MachineService.MkMachine(minfo, service.SiteId)));
				// Machines from each site are tagged with that site's id, while the local ones
				// above carry service.SiteId.
				foreach (var siteInfo in service.ListSites(false))
				{
					var siteMachines = siteInfo.OrderBy(minfo => minfo.MachineName.Get)
						.Select(minfo => MachineService.MkMachine(minfo, siteInfo.SiteId));
					machines.AddRange(siteMachines);
					var provisionalSiteMachines = siteInfo.ProvisionalMachines.OrderBy(minfo => minfo.MachineName.Get)
						.Select(minfo => MachineService.MkMachine(minfo, siteInfo.SiteId));
					provisionalMachines.AddRange(provisionalSiteMachines);
				}
				// Unlike the other two paths, this response sets no NewMachineLink.
				return new MachinesResponse
				{
					Machines = new Machines
					{
						MachinesList = machines.DistinctBy(x => x.MachineId).ToList(),
						ProvisionalMachinesList = provisionalMachines.DistinctBy(x => x.MachineId).ToList()
					}
				};
			}

			// Only the first id that LookupSite resolves gives a response, because the inner loop
			// returns. Ids that resolve to nothing pass on to the next id, and if none resolve,
			// the local listing below is returned.
			foreach (var sid in SiteId.TryFromMachines(request).Where(sid => !sid.IsThisSite()))
			{
				if (request.Ping)
				{
					service.PingSite(sid).Wait();
					// The site's LastModified is checked against the request only after the ping,
					// and an unchanged site ends the request with a 304 error.
					foreach (var sinfo in service.LookupSite(sid))
						if (Request.HasNotModifiedSince(sinfo.LastModified))
							throw new HttpError(HttpStatusCode.NotModified, "not modified");
				}
				foreach (var sinfo in service.LookupSite(sid))
				{
					var minfos = sinfo.OrderBy(minfo => minfo.MachineName.Get)
					                  .Select(minfo => MachineService.MkMachine(minfo))
					                  .ToList();
					var pminfos = sinfo.ProvisionalMachines.OrderBy(minfo => minfo.MachineName.Get)
					                   .Select(minfo => MachineService.MkMachine(minfo))
					                   .ToList();

					var rmachines = new Machines
					{
						MachinesList = minfos,
						ProvisionalMachinesList = pminfos,
						NewMachineLink = MachineService.NewMachineLink(sinfo.SiteId)
					};
					return new MachinesResponse
					{
						Machines = rmachines
					};
				}
			}

			if (request.Ping) service.PingAllMachines().Wait();
			var allmachines = service.ListMachines(true)
							   .OrderBy(minfo => minfo.MachineName.Get)
							   .Select(minfo => MachineService.MkMachine(minfo))
							   .ToList();
			var allprovmachines = service.ListProvisionalMachines()
								  .OrderBy(minfo => minfo.MachineName.Get)
								  .Select(minfo => MachineService.MkMachine(minfo))
								  .ToList();
			var response = new Machines
			{
				MachinesList = allmachines,
				ProvisionalMachinesList = allprovmachines,
				NewMachineLink = MachineService.NewMachineLink()
			};

			return new MachinesResponse {Machines = response};
		}

		#endregion

		#region statics

		public static Link Link()
		{
			return new Machines().GetLink();
		}

		public static Link Link(string siteId)
		{
			return new Machines {SiteId = siteId}.GetLink();
		}

		#endregion

		#region helpers

		protected override HelperBase RestServiceHelper
		{
			get { return new Helper(); }
		}

		public class Helper : HelperBase
		{
			protected override IEnumerable<string> GetKeyFields(Machines request)
			{
				return CollectKeys(request.SiteId);
			}

			public override Maybe<DateTime> LastModified(Machines request, bool forResponse)
			{
				// A pinged request gets no timestamp before its response exists, so its
				// not-modified check happens in ProcessGet after the ping.
				if (request.Ping && !forResponse) return Maybe<DateTime>.Nothing;
				var service = WebService.Instance;
				// The first site the request's id resolves to supplies the time; with none, this
				// site's own time is used.
				foreach (var sinfo in
						SiteId.TryFromMachines(request).SelectMany(sid => service.LookupSite(sid)))
					return sinfo.LastModified;
				return service.ThisSiteLastModified;
			}
		}

		#endregion
	}
}
