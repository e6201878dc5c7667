/*
 * Defines the machine request and response types and the REST service that reads, adds, updates
 * and removes machines. GET, PUT and DELETE first ask LookupRestClientSite whether the machine
 * belongs to a subsite. If it does, the call is forwarded to that site's REST client and its
 * response is returned as is; otherwise local WebService state is used. POST only adds to this
 * node, and when the id or name is missing it fills in details by querying the new machine's own
 * /machine endpoint. MkMachine is the single place where MachineInfo becomes the API shape with
 * its links. Blocking on async results raises AggregateException, which each handler flattens so
 * the caller sees the first inner error.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Functional.Async;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Globalization;
using WelmeVio.Text;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// A GET on /machine with no id returns this node's own machine. Authentication applies to
    /// every verb except POST.
    /// </summary>
    [Route("/machine", Summary = "Get machine details", Notes = "Get machine details for this MultiSite Manager node", Verbs = "GET")]
    [Route("/machines", Summary = "Add a new machine", Notes = "Add a new machine to a site controller", Verbs = "POST")]
    [Route("/machines/{MachineId}", Summary = "Get machine details", Notes = "Get details for a machine that is under MultiSite Manager", Verbs = "GET")]
    [Route("/machines/{MachineId}", Summary = "Update machine details", Notes = "Update details for a machine under MultiSite Manager",  Verbs = "PUT")]
    [Route("/machines/{MachineId}", Summary = "Remove machine", Notes = "Remove a machine from MultiSite Manager", Verbs = "DELETE")]
    [ApiResponse(HttpStatusCode.Conflict, "Machine already exists")]
    [MachineNotFoundApiResponse]
    [RequiredSitePermission]
    [Authenticate(ApplyTo.All & ~ApplyTo.Post)]
    public class Machine : MachineBase, IReturn<MachineResponse>
    {
    }

    /// <summary>
    /// Wraps a single machine; ResponseStatus carries error details when a request fails.
    /// </summary>
    public class MachineResponse : IHasResponseStatus
    {
        [Description("Machine details")]
        public Machine Machine { get; set; }
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class MachineService: RestServiceBase<Machine, MachineResponse>
    {
        public static Link Link(String machineId)
        {
            return new Machine { MachineId = machineId }.GetLink();
        }

        public static Link NewMachineLink()
        {
            // Builds a POST link with no site, for adding a machine directly to this node.
            return new Machine().GetLink("POST");
        }

        public static Link NewMachineLink(SiteId siteId)
        {
            return new Machine { SiteId = siteId }.GetLink("POST");
        }

        protected override HelperBase RestServiceHelper
        {
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            protected override IEnumerable<String> GetKeyFields(Machine request)
            {
                // Cache entries are keyed by machine id only, so the local-machine request (empty
                // id) shares one key.
                return CollectKeys(request.MachineId);
            }
        }

        public static Machine MkMachine(MachineInfo machineInfo)
        {
            // With no site, SiteId and SiteName in the result stay null.
            return MkMachine(machineInfo, null);
        }

        public static Machine MkMachine(MachineInfo machineInfo, SiteId? siteId)
        {
            String siteName = null;
            if (siteId.HasValue)
            {
                Maybe<SiteInfo> site = WebService.Instance.LookupSite(siteId.Value);
                // The foreach over a Maybe runs at most once; if the site is unknown, siteName
                // stays null.
                foreach (var s in site)
                    siteName = s.SiteName;
            }
            // MachineOffset is flattened from a TimeSpan to milliseconds, so 1.5 seconds becomes
            // 1500. JobsStatusSummary keys are converted to strings with ToString. InjectSelfLink
            // runs after every other field is set.
            Machine machine = new Machine {
                MachineId = machineInfo.MachineId.Get,
                MachineName = machineInfo.MachineName,
                UseHttps = machineInfo.UseHttps,
                Hostname =machineInfo.Hostname,
                Port = machineInfo.Port,
                UserName = machineInfo.UserName,
                Comment = machineInfo.Comment,
                RemoteConsolePort = machineInfo.RemotingPort,
                MachineStatus = machineInfo.MachineStatus,
                PrineRexVersion = machineInfo.PrineRexVersion,
                PrineRexInternalVersion = machineInfo.PrineRexInternalVersion,
                IsBetaVersion = machineInfo.IsBetaVersion,
                IsBlocked = machineInfo.IsBlocked,
                CSGEnabled = machineInfo.CSGEnabled,
                SoftwareEdition = machineInfo.SoftwareEdition,
                LastContacted = machineInfo.LastContacted,
                MachineOffset = machineInfo.MachineOffset.TotalMilliseconds,
                RemoteConsoleEnabled = machineInfo.RemoteConsoleEnabled,
                NumEnabledJobs = machineInfo.NumEnabledJobs,
                JobsStatusSummary = (machineInfo.JobsStatusSummary.Get.MapKeys(k => k.ToString())).ToDictionary(),
                PingLink = PingService.Link(machineInfo.MachineId),
                BackupJobsLink = BackupJobsService.Link(machineInfo.MachineId, BackupJobResponseFormat.Full),
                JobSummariesLink = JobSummariesService.Link(machineInfo.MachineId, 0, null),
                JobExecutionsLink = JobExecutionsService.Link(machineInfo.MachineId),
                SystemInfoLink = SystemInfoService.Link(machineInfo.MachineId),
                ProductsLink = ProductsService.Link(machineInfo.MachineId),
                RemoteConsoleLink = RemoteConsoleService.Link(machineInfo.MachineId.Get),
                ContactSupportLink = ContactSupportService.Link(machineInfo.MachineId),
                SiteId = siteId.HasValue ? (String)siteId.Value : null,
                SiteName = siteName,
                BackupCareRemaining = machineInfo.BackupCareRemaining,
                BackupCareRemainingType = machineInfo.BackupCareLicenseType,
                FailedCertificate = machineInfo.FailedCertificate,
                IsMSP = machineInfo.IsMSP,
                LastCheckDateMSP = machineInfo.LastCheckDateMSP,
                LastCheckSuccessfulMSP = machineInfo.LastCheckSuccessfulMSP,
            }.InjectSelfLink();
            return machine;
        }

        protected sealed override MachineResponse ProcessGet(Machine request)
        {
            WebService ws = WebService.Instance;
            // An empty or null id means the node itself; MachineInfo.IfValid supplies its details.
            if (String.IsNullOrEmpty(request.MachineId))
            {
                // This is the local machine's details
                return new MachineResponse
                {
                    Machine = MkMachine(ws.MachineInfo.IfValid())
                };
            }
            MachineId machineId = request.GetMachineId();
            try
            {
                // Is the requested machine on a subsite?
                foreach (var result in ws.LookupRestClientSite(machineId)
                    .Select(client => client.Get<MachineResponse>("/machines/" + (String)machineId, request, IfModifiedSince).Result.ToResponseDto()))
                {
                    // Select is lazy, so the remote GET runs only when this loop pulls a client,
                    // and the first result is returned at once. IfModifiedSince is passed through
                    // to the remote call.
                    return result;
                }
            }
            catch (AggregateException ae)
            {
                // Flatten followed by InnerException surfaces the first underlying failure, such
                // as an HttpError from the remote site, instead of the AggregateException wrapper.
                throw ae.Flatten().InnerException;
            }
            
            // Reached only when no subsite client was found; an empty lookup falls through to the
            // 404.
            foreach (var result in ws.LookupMachine(machineId))
            {
                return new MachineResponse
                {
                    Machine = MkMachine(result)
                };
            }
            throw new HttpError(HttpStatusCode.NotFound, "machine not found");
        }

        protected sealed override MachineResponse ProcessPost(Machine request)
        {
            WebService ws = WebService.Instance;
            // A request whose data resolves to a site id is rejected; POST here never targets
            // another site.
            if (!SiteId.TryFromMachine(request).IsEmpty)
            {
                throw new HttpError(HttpStatusCode.BadRequest, "Adding machine to another site is not allowed");
            }
            // A standalone node cannot hold other machines, so adding one is refused before any
            // network call.
            if (ws.IsStandalone)
            {
                throw new HttpError(HttpStatusCode.BadRequest, "Adding machine to MultiSite Manager not allowed");
            }
            MachineInfo machineInfo = new MachineInfo(request);
            try
            {
                // Fill out machine name if it's missing - this always requires reaching the reaching out to the machine :(
                if (String.IsNullOrEmpty(request.MachineId) || String.IsNullOrEmpty(request.MachineName))
                {
                    // The client is built from the request's host, port, HTTPS flag and
                    // credentials, and Result blocks until the machine answers.
                    var client = machineInfo.GetRestClient();
                    using (var task = client.Get<MachineResponse>("/machine"))
                    {
                        MachineResponse response = task.Result.ToResponseDto();
                        // Each Set returns the info object that the next property is read from,
                        // and the final one replaces machineInfo. Connection settings and
                        // credentials from the request are kept; only the fields below come from
                        // the remote reply.
                        machineInfo = machineInfo
                            .MachineId.Set(response.Machine.GetMachineId())
                            .MachineName.Set(response.Machine.MachineName)
                            .PrineRexVersion.Set(response.Machine.PrineRexVersion)
                            .PrineRexInternalVersion.Set(response.Machine.PrineRexInternalVersion)
                            .IsBetaVersion.Set(response.Machine.IsBetaVersion)
                            .IsBlocked.Set(response.Machine.IsBlocked)
                            .CSGEnabled.Set(response.Machine.CSGEnabled)
                            .SoftwareEdition.Set(response.Machine.SoftwareEdition)
                            .RemoteConsoleEnabled.Set(response.Machine.RemoteConsoleEnabled)
                            .RemotingPort.Set(response.Machine.RemoteConsolePort)
                            .BackupCareLicenseType.Set(response.Machine.BackupCareRemainingType)
                            .BackupCareRemaining.Set(response.Machine.BackupCareRemaining)
                            .FailedCertificate.Set(response.Machine.FailedCertificate)
                            .IsMSP.Set(response.Machine.IsMSP)
                            .LastCheckDateMSP.Set(response.Machine.LastCheckDateMSP)
                            .LastCheckSuccessfulMSP.Set(response.Machine.LastCheckSuccessfulMSP);
                    }
                }
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerException;
            }
            // Runs only after the lookup succeeded or was not needed; if contacting the machine
            // fails, the exception leaves before anything is added.
            ws.AddMachine(machineInfo);
            return new MachineResponse
            {
                // don't use response.machine machine info because it could be missing the user name
                Machine = MkMachine(machineInfo)
            };
        }

        protected sealed override MachineResponse ProcessPut(Machine request)
        {
            WebService ws = WebService.Instance;
            MachineId machineId = request.GetMachineId();
            MachineInfo machineInfo = new MachineInfo(request);
            try
            {
                // Is the requested machine on a subsite?
                foreach (var response in ws.LookupRestClientSite(machineId)
                    .Select(client => client.Put<MachineResponse>("/machines/" + (String)machineId, request).Result.ToResponseDto()))
                {
                    ws.PingSiteOfMachine(machineId); // we always ping, rather than looking at the response
                    // The subsite's own response is returned unchanged; local state is not updated
                    // here.
                    return response;
                }
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerException;
            }

            // UpdateMachine yields nothing for an unknown machine, which falls through to the 404
            // below.
            foreach (var resultMachineInfo in ws.UpdateMachine(machineInfo))
            {
                return new MachineResponse
                {
                    Machine = MkMachine(resultMachineInfo)
                };
            }
            throw new HttpError(HttpStatusCode.NotFound, "machine not found");
        }

        protected sealed override MachineResponse ProcessDelete(Machine request)
        {
            WebService ws = WebService.Instance;
            MachineId machineId = request.GetMachineId();
            try
            {
                foreach (var response in ws.LookupRestClientSite(machineId)
                    .Select(client => client.Delete<MachineResponse>("/machines/" + (String)machineId).Result.ToResponseDto()))
                {
                    // Ping the site to make sure that we know about the site (or no longer know about the site if all that we know about it
                    // is this machine), and then regardless of success/failure rebuild the routing table and return
                    ws.PingSiteOfMachine(machineId).Then(ws.RebuildRoutingTable).IgnoreExceptions();
                    // The subsite's response is returned without waiting for the ping and routing
                    // rebuild chain, and failures in that chain are ignored.
                    return response;
                }
            }
            catch (AggregateException ae)
            {
                throw ae.Flatten().InnerException;
            }

            // Local removal; the response echoes the request rather than the stored details of the
            // removed machine.
            ws.RemoveMachine(machineId);
            return new MachineResponse
            {
                Machine = request
            };
        }
    }
}
