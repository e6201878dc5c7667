/*
 * Routes a REST request to one of three places: local processing, a single remote machine or site
 * through an async REST client, or every machine or site at once, merging the replies. Process is
 * the entry point. It reads the request's machine id and then does one of three things: calls base
 * processing, fans out through callClient or recursive Process calls and merges the combined
 * results with the subclass's accumulator, or forwards to one client via callClientOrCache, which
 * also reads and writes the shared cache client. RoutingTable maps machine ids to their sites.
 * ServerCertificateValidationScope temporarily replaces the process-wide certificate callback and
 * idle time, then restores both on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using WelmeVio.WebServices;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Common;
using ServiceStack.CacheAccess;
using ServiceStack.Common.Web;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Functional;
using System.IO;
using WelmeVio.BA.Licensing;
using WelmeVio.Functional.Async;

namespace WelmeVio.BA.WebServices
{
    public abstract class RoutableRestServiceBase<TRequest, TResponse> : RestServiceBase<TRequest, TResponse>
        where TRequest : IHasMachineId, IReturn<TResponse>
        where TResponse : class, IHasResponseStatus
    {
        /// <summary>
        /// Base timeout for routed calls; callClient doubles it for broadcasts or when the target
        /// machine cannot be looked up.
        /// </summary>
        protected virtual TimeSpan Timeout()
        {
            return AsyncRestClient.NormalTimeout;
        }

        /// <summary>
        /// Applied to the response of each single-target call made through callClientOrCache,
        /// before licence filtering and caching; the default returns it unchanged.
        /// </summary>
        protected virtual TResponse FilterRoutedResponse(TResponse response)
        {
            return response;
        }

        protected virtual TResponse FilterUnlicensed(TResponse response)
        {
            return response;
        }

        /// <summary>
        /// Sets the timeout on the passed client, then dispatches by verb; any verb other than GET,
        /// PUT or DELETE is sent as POST, and DELETE sends no body. Broadcast ids or an empty
        /// machine lookup get Timeout() twice (a 30 s Timeout gives 60 s), UseShortTimeout gets
        /// ShortTimeout, and everything else gets Timeout().
        /// </summary>
        Task<HttpResponse<TResponse>> callClient(TRequest request, string httpMethod, AsyncRestClient client)
        {
            if (request.HasBroadcastMachineId() || request.HasBroadcastAllSitesId() || 
                WebService.Instance.LookupMachine(MachineId.UnsafeFromString(request.MachineId)).IsEmpty) {
                client.Timeout = Timeout() + Timeout();
            } else if (request.UseShortTimeout) {
                client.Timeout = AsyncRestClient.ShortTimeout;
            } else {
                client.Timeout = Timeout();
            }
            // The URI comes from the request's own link for this verb, so each request type
            // decides its route.
            string uri = request.GetLink(httpMethod).Uri;
            switch (httpMethod)
            {
                case "GET":
                    return client.Get<TResponse>(uri, request, IfModifiedSince);
                case "PUT":
                    return client.Put<TResponse>(uri, request);
                case "DELETE":
                    return client.Delete<TResponse>(uri);
                default:
                    return client.Post<TResponse>(uri, request);
            }
        }

        /// <summary>
        /// Non-GET verbs first evict this request's key plus the helper's dependent keys, so a
        /// later GET can't return data cached before the change. A GET may then be answered from
        /// cache; otherwise the remote result is filtered and stored once the task completes.
        /// </summary>
        Task<HttpResponse<TResponse>> callClientOrCache(TRequest request, string httpMethod, AsyncRestClient client)
        {
            var helper = RestServiceHelper;
            var cacheKey = helper.GetCacheKey(request);
            var cacheClient = this.GetCacheClient();

            if (httpMethod != "GET")
            {
                // always remove on something else but get
                var toremove = Enumerable<string>.Cons(cacheKey, helper.KeysToRemoveOnCacheReset(request));
                cacheClient.RemoveAll(toremove);
            }

            if (CanServeResultFromCache) {
                TResponse cr = cacheClient.Get<TResponse>(cacheKey);
                if (cr != null) {
                    // A cache hit is wrapped as an already completed OK response and skips the
                    // remote call.
                    return WelmeVio.Functional.Async.Async.ToTask(HttpResponse.Ok<TResponse>(cr));
                }
            }
            
            // Filtering runs inside the projection, so callers of the returned task only see
            // filtered responses.
            var t = WelmeVio.Functional.Async.Async.Select(callClient(request, httpMethod, client), httpResp => {
                httpResp.Response = httpResp.Response.Select(FilterRoutedResponse);

                // if it's a standalone central server only return licensed client data
                if (WebService.Instance.IsStandalone && request is IHasLicenseFilter && ((IHasLicenseFilter)request).LicensedOnly)
                {
                    // loop over all sites routing to the given machine id
                    foreach (var mid in WebService.Instance.LookupMachineForAnywhere(request.GetMachineId()))
                    {
                        var minfo = mid.Item1;
                        // Data is filtered for a site that is not MSP, has a negative BackupCare
                        // remaining count, and either isn't on a subscription licence or the
                        // product isn't in trial. FilterUnlicensed is applied again for each such
                        // site.
                        if (!minfo.IsMSP &&
                            (minfo.BackupCareRemaining < 0 && (minfo.BackupCareLicenseType.Get != BackupCareLicenseType.Subscription ||
                            !(BAProductManager.GetInstance().IsInTrial))))
                        {
                            httpResp.Response = httpResp.Response.Select(FilterUnlicensed);
                        }
                    }
                }

                return httpResp; 
            });

            // Caching is a side continuation that runs only after successful completion; the
            // returned task t does not wait for it, and any exception while caching is swallowed.
            // With no expiry from the helper, the Set overload without a time span is used.
            t.ContinueWith(tsk =>
            {
                try
                {
                    // Cache the result
                    var dto = tsk.Result.ToResponseDto<TResponse>();
                    if (CanCacheResult)
                    {
                        var timeSpan = helper.CacheExpiryTimeSpan(request);
                        if (timeSpan.HasValue)
                        {
                            cacheClient.Set<TResponse>(cacheKey, dto, timeSpan.Value);
                        }
                        else
                        {
                            cacheClient.Set<TResponse>(cacheKey, dto);
                        }
                    }
                }
                catch
                {
                    // Don't fail the response if we can't cache
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            return t;
        }

        /// <summary>
        /// Supplies the merge step for broadcast replies; with the default Nothing, Process rejects
        /// both kinds of broadcast with 400.
        /// </summary>
        protected virtual Maybe<AccumulateResponsesDelegate> AccumulateResponsesFunc()
        {
            return Maybe<AccumulateResponsesDelegate>.Nothing;
        }

        protected delegate TResponse AccumulateResponsesDelegate(TRequest request, IEnumerable<TResponse> responses);

        /// <summary>
        /// Lets pageable requests adjust themselves before going to several targets; the same
        /// instance is modified and returned.
        /// </summary>
        TRequest FilterBroadcastRequest(TRequest request)
        {
            // pageable request?
            foreach (var pr in request.SafeCast<IPageableRequest>()) {
                pr.ModifyBroadcastRequest();
            }
            return request;
        }

        /// <summary>
        /// Cloning leaves the caller's request untouched while each target gets its own machine id.
        /// </summary>
        static T CopyWithMachineId<T>(T dto, MachineId machineId) where T : IHasMachineId {
            var resultDto = dto.Clone();
            resultDto.MachineId = machineId;
            return resultDto;
        }

        static T CopyWithBroadcastMachineId<T>(T dto) where T : IHasMachineId {
            var resultDto = dto.Clone();
            resultDto.SetBroadcastMachineId();
            return resultDto;
        }

        /// <summary>
        /// Local requests get a licence check and go to base processing. All-sites broadcasts call
        /// each permitted site and add a local recursive call. Machine broadcasts, or requests for
        /// this site, recurse once per listed machine. A request for another site goes to that
        /// site's client, and any other request goes to its machine's client through the cache. An
        /// unknown machine gives 404.
        /// </summary>
        protected sealed override Task<HttpResponse<TResponse>> Process(TRequest request, string httpMethod, Func<TRequest, TResponse> processLocal)
        {
            var service = WebService.Instance;
            MachineId mid = request.GetMachineId();
            if (mid.IsThisMachine()) {
                // license filter check only on local machines for now

                if (request is IHasLicenseFilter && ((IHasLicenseFilter)request).LicensedOnly &&
                    !service.HasBackupCareTrialOrBetaOrSubscription(true))
                {
                    throw new HttpError(HttpStatusCode.Forbidden, "not licensed");
                }

                return base.Process(request, httpMethod, processLocal);
            }

            Maybe<SiteId> siteId = request.TryGetSiteId();
            if (request.HasBroadcastAllSitesId())
            {
                // The session user name limits the fan-out to sites this user may access;
                // KnownReachableOnly also drops sites whose status isn't Ok.
                string username = this.GetSession(false).UserName;                
                foreach (var accumulateResponses in AccumulateResponsesFunc())
                {                    
                    // SelectMany over the client lookup skips sites with no REST client, so they
                    // add no task.
                    var taskList = service.ListSites(true).Where(siteInfo => (!request.KnownReachableOnly || (MachineStatus)siteInfo.MachineStatus == MachineStatus.Ok)
                        && service.HasSitePermission(username, siteInfo.SiteId))
                        .SelectMany(site => WebService.Instance.LookupRestClient(site.MachineId.Get), (site, client) => callClient(CopyWithBroadcastMachineId(request), httpMethod, client)).ToList();
                    
                    // Adds this server's own share by recursing with a cloned request that carries
                    // a broadcast machine id.
                    var t2 = Process(FilterBroadcastRequest(CopyWithBroadcastMachineId(request)), httpMethod, processLocal);
                    taskList.Add(t2);
                    
                    // The combined responses are turned into DTOs and merged by the accumulator,
                    // together with the original request, into one OK response.
                    return taskList.CombineSuccessful().Select((IEnumerable<HttpResponse<TResponse>> responses) => {
                        IEnumerable<TResponse> dtos = responses.Select(r => r.ToResponseDto<TResponse>());
                        return new { responses, responseDtos = dtos };
                    }).Select(a => HttpResponse.Ok(accumulateResponses(request, a.responseDtos)));
                }
                throw new HttpError(HttpStatusCode.BadRequest, "invalid site broadcast request");
            }
            else if (request.HasBroadcastMachineId() || siteId.Match(false, sid => sid.IsThisSite()))
            {
                // broadcast
                foreach (var accumulateResponses in AccumulateResponsesFunc())
                {
                    // A machine is skipped when the request wants licensed data and the machine
                    // isn't licensed, on trial or in beta, or when KnownReachableOnly is set and
                    // its status isn't Ok. Each remaining machine gets a cloned request carrying
                    // its own id, and Process recurses on it.
                    var taskList = service.ListMachines(true).Where(minfo => !(request is IHasLicenseFilter && ((IHasLicenseFilter)request).LicensedOnly && !minfo.IsBackupCareLicensedTrialOrBeta))
                        .Where(minfo => !request.KnownReachableOnly || (MachineStatus)minfo.MachineStatus == MachineStatus.Ok)
                        .Select(minfo => new { machineInfo = minfo, machineRequest = FilterBroadcastRequest(CopyWithMachineId(request, minfo.MachineId.Get)) })                        
                        .Select(a => Process(a.machineRequest, httpMethod, processLocal));

                    // combine results.
                    return taskList.CombineSuccessful().Select(responses => {
                        IEnumerable<TResponse> dtos = responses.Select(r => r.ToResponseDto<TResponse>());
                        return new { responses, responseDtos = dtos };
                    }).Select(a => HttpResponse.Ok(accumulateResponses(request, a.responseDtos)));
                }
                throw new HttpError(HttpStatusCode.BadRequest, "invalid broadcast request");
            }
            // A request addressed to a site goes to that site's machine client with a broadcast
            // machine id; this path does not use the cache.
            foreach (var client in siteId.SelectMany(sid => service.LookupRestClient(sid.MachineId))) {
                return callClient(CopyWithBroadcastMachineId(request), httpMethod, client);
            }                
            // The loop returns from the first client found; if the lookup is empty, the body never
            // runs and the 404 below is thrown.
            foreach (var client in service.LookupRestClient(request.GetMachineId())) {
                return callClientOrCache(request, httpMethod, client);
            }
            throw new HttpError(HttpStatusCode.NotFound, "unknown machine");
        }
    }    

    /// <summary>
    /// Maps each machine id to its site; RefreshSite builds a new table from dict.AddRange instead
    /// of assigning to this one.
    /// </summary>
    class RoutingTable
    {
        Map<MachineId, SiteId> dict;

        public RoutingTable(IEnumerable<SiteInfo> sites)
        {
            // Each SiteInfo enumerates its machines, and each machine becomes one key paired with
            // the owning site's id.
            var flatList = sites.SelectMany(site => site, (site, machineInfo) => KeyValuePair.Create(machineInfo.MachineId.Get, site.SiteId));
            dict = new Map<MachineId, SiteId>(flatList);
        }

        RoutingTable(Map<MachineId, SiteId> dict)
        {
            this.dict = dict;
        }

        public RoutingTable RefreshSite(SiteInfo siteInfo)
        {
            var machineIdList = siteInfo.Select(mi => KeyValuePair.Create(mi.MachineId.Get, siteInfo.SiteId));
            return new RoutingTable(dict.AddRange(machineIdList));
        }

        public Maybe<SiteId> Lookup(MachineId m)
        {
            return dict.Lookup(m);
        }
    }

    /// <summary>
    /// Holds a process-wide certificate callback and a zero idle time for the life of the scope.
    /// Because both settings are static on ServicePointManager, they affect every request in the
    /// process, and nested scopes must be disposed in reverse order to restore correctly.
    /// </summary>
    class ServerCertificateValidationScope : IDisposable
    {
        private readonly System.Net.Security.RemoteCertificateValidationCallback _previous;
        private int _previousMaxServicePointIdleTime;

        public ServerCertificateValidationScope(WebRequest request, System.Net.Security.RemoteCertificateValidationCallback callback)
        {
            this._previousMaxServicePointIdleTime = ServicePointManager.MaxServicePointIdleTime;
            ServicePointManager.MaxServicePointIdleTime = 0;//Disables persistent connections so that hopefully we pick up certificate changes immediately
            this._previous = ServicePointManager.ServerCertificateValidationCallback;
            // A certificate is accepted if the given callback approves it for the matching request
            // (or for any sender when request is null), else if the previous callback approves it,
            // else only when there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain,
                System.Net.Security.SslPolicyErrors errors) =>
            {
                bool result = false;
                if (request == null || sender == request)
                {
                    result = callback(sender, certificate, chain, errors);
                }
                if (result) return true;
                if (this._previous != null)
                {
                    result = _previous(sender, certificate, chain, errors);
                }
                if (result) return true;
                return errors == System.Net.Security.SslPolicyErrors.None;
            };
        }

        /// <summary>
        /// Restores the idle time and callback saved in the constructor.
        /// </summary>
        public void Dispose()
        {
            ServicePointManager.MaxServicePointIdleTime = _previousMaxServicePointIdleTime;
            ServicePointManager.ServerCertificateValidationCallback = _previous;
        }
    }
}
