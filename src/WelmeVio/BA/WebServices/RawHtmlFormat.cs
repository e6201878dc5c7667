/*
 * Registers a text/html response writer with ServiceStack that writes a DTO's Html property to the
 * response as UTF-8 bytes.
 */
using WelmeVio.BA.WebServices.Api;
using ServiceStack.Text;

namespace WelmeVio.BA.WebServices
{
    using ServiceStack.Common.Web;
    using ServiceStack.ServiceHost;
    using ServiceStack.WebHost.Endpoints;
    using ServiceStack.WebHost.Endpoints.Extensions;

    public class RawHtmlFormat : IPlugin
    {
        private IAppHost AppHost { get; set; }

        public void Register(IAppHost appHost)
        {
            AppHost = appHost;
            // The null argument leaves no deserializer registered, so this format is used only for
            // responses.
            appHost.ContentTypeFilters.Register("text/html", SerializeToStream, null);
        }

        public void SerializeToStream(IRequestContext requestContext, object dto, IHttpResponse httpRes)
        {
            if (requestContext.ResponseContentType != "text/html")
                return;

            var htmlHolder = dto as IHasHtml;

            // A DTO that does not implement IHasHtml, or whose Html is blank, gets no body written
            // at all.
            if (htmlHolder == null || string.IsNullOrWhiteSpace(htmlHolder.Html))
                return;

            var bytes = htmlHolder.Html.ToUtf8Bytes();

            httpRes.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
