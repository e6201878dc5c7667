/*
 * Acts as a ServiceStack request filter that checks the caller's site permission, but only when
 * the web service runs standalone. Its priority places it after standard authentication, so a
 * session is available. A request whose DTO names a site or machine the session user may not reach
 * ends with a 403 response. The site id is checked first, then the machine id.
 */
using System;
using ServiceStack.Common.Web;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using WelmeVio.Functional;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Logging;
using WelmeVio.WebServices;
using ServiceStack.Text;
using ServiceStack.WebHost.Endpoints.Extensions;

namespace WelmeVio.BA.WebServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class RequiredSitePermissionAttribute : AuthenticateAttribute
    {
        public RequiredSitePermissionAttribute(ApplyTo applyTo)
        {
            ApplyTo = applyTo;
            Priority = -80; // ensure executed after standard authentication.
        }

        public RequiredSitePermissionAttribute()
            : base(ApplyTo.All)
        {
            Priority = -80; // ensure executed after standard authentication.
        }

        /// <summary>
        /// A DTO with a permitted SiteId passes at once. With a MachineId, the request passes when
        /// the id is empty or one of two literals, when any site found for the machine is
        /// permitted, or when the machine lies in a permitted site. Without a MachineId, the
        /// request passes unless it carried a non-empty SiteId that failed the check.
        /// </summary>
        public override void Execute(IHttpRequest req, IHttpResponse res, object requestDto)
        {
            if (!WebService.Instance.IsStandalone)
                return;

            var siteIdParam = requestDto as IHasSiteId;
            if (siteIdParam != null)
            {
                var session = req.GetSession();
                if (!siteIdParam.SiteId.IsNullOrEmpty() && WebService.Instance.HasSitePermission(session.UserName, siteIdParam.SiteId))
                {
                    return;
                }
            }


            var machineIdParam = requestDto as IHasMachineId;
            if (machineIdParam != null)
            {
                if (machineIdParam.MachineId.IsNullOrEmpty())
                    return;

                // These two literal ids pass without any permission check.
                if (machineIdParam.MachineId == "allsites" || machineIdParam.MachineId == "all")
                    return;

                var session = req.GetSession();
                foreach (var siteId in machineIdParam.TryGetSiteId())
                {
                    if (WebService.Instance.HasSitePermission(session.UserName, siteId.ToString()))
                        return;
                }

                if (WebService.Instance.IsMachineInPermittedSite(session.UserName, MachineId.FromDto(machineIdParam)))
                    return;
            }
            else if (siteIdParam == null || siteIdParam.SiteId.IsNullOrEmpty())
                return;

            res.StatusCode = 403;
            res.StatusDescription = "Not a permitted site";

            // Ending the request here keeps the service from running and sends the 403.
            res.EndServiceStackRequest(skipResponse: false);
        }
    }
}
