/*
 * Serves the entry point at GET /index. The reply normally carries a link to the machines list.
 * When an HTML response is requested, it instead returns index.html from the configured views
 * directory and honours conditional requests against that file's last write time.
 */
using System;
using System.ComponentModel;
using System.IO;

using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.ServiceHost;

using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using WelmeVio.Preferences;

namespace WelmeVio.BA.WebServices.Api
{
    [Route("/index", "GET"
        , Summary = "MultiSite Manager web application entry point"
        , Notes = "If HTML response is requested (e.g. using \"?format=html\" or by entering the URL directly in the web browser's location bar) "
        + "then the web application's main index.html page will be returned instead of the IndexResponse DTO.")]
    public class Index : IReturn<IndexResponse>
    {
        [Description("Link get the machines list")]
        public Link MachinesLink { get; set; }
    }

    public class IndexResponse : IHasResponseStatus
    {
        [Description("Machines index")]
        public Index Index { get; set; }
        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    public class IndexService : Service, IGet<Index>
    {
        public object Get(Index request)
        {
            var response = new IndexResponse()
            {
                Index = new Index
                {
                    MachinesLink = MachinesService.Link(),
                }
            };

            // EndpointAttributes is a flag set, so this is a bitwise test. Only the Html bit
            // decides between the page and the DTO.
            if ((this.RequestContext.EndpointAttributes & EndpointAttributes.Html) == EndpointAttributes.Html)
            {
                // The page is always read from disk under BacaViewsPath. The DTO built above is
                // still passed along with it.
                var indexHtml = new FileInfo(Path.Combine(BasicPreferences.GetInstance().BacaViewsPath, "index.html"));
                var lastModified = indexHtml.LastWriteTimeUtc;
                // Returns NotModified when the request shows the client already holds this version
                // of the page, judged by the file's UTC write time.
                if (Request.HasNotModifiedSince(lastModified))
                {
                    return HttpResponse<IndexResponse>.NotModified;
                }
                var httpResponse = HttpResponse.Create(response, indexHtml, false);
                // Sends the same timestamp back so the browser can make the conditional request
                // checked above on its next visit.
                httpResponse.LastModified = lastModified;
                return httpResponse;
            }
            else
            {
                return HttpResponse.Ok(response);
            }
        }
    }
}
