// Stands in for Ninject's OWIN hosting (Ninject.Web.Common.OwinHost and Ninject.Web.WebApi.OwinHost) and
// the Web API OWIN adapter under it (Microsoft.AspNet.WebApi.Owin; no package registry serves them
// here): the kernel is kept for the pipeline, Web API resolves its controllers and services through it,
// and each request reaching UseNinjectWebApi is handed to Web API's HttpServer and its answer written back
// (one no route matches goes on to the next middleware).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Dependencies;
using Microsoft.Owin;
using Ninject;
using Owin;

namespace Ninject.Web.Common.OwinHost
{
    public static class OwinAppBuilderExtensions
    {
        internal const string KernelKey = "ninject.Kernel";

        public static IAppBuilder UseNinjectMiddleware(this IAppBuilder app, Func<IKernel> createKernel)
        {
            var kernel = new Lazy<IKernel>(createKernel);
            app.Properties[KernelKey] = kernel;
            return app;
        }
    }
}

namespace Ninject.Web.WebApi.OwinHost
{
    using Ninject.Web.Common.OwinHost;

    public static class OwinWebApiAppBuilderExtensions
    {
        public static IAppBuilder UseNinjectWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            if (app.Properties.TryGetValue(OwinAppBuilderExtensions.KernelKey, out var kernel))
            {
                configuration.DependencyResolver = new NinjectDependencyResolver(((Lazy<IKernel>)kernel).Value);
            }
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(async (context, next) =>
            {
                var listenerRequest = context.Request.ListenerContext.Request;
                var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri);
                if (listenerRequest.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.Body);
                }
                foreach (var name in context.Request.Headers.Keys)
                {
                    var values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                request.SetRequestContext(new System.Web.Http.Controllers.HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = context.Request.User,
                    VirtualPathRoot = "/",
                    IsLocal = listenerRequest.IsLocal,
                    Url = new System.Web.Http.Routing.UrlHelper(request),
                });

                using (var response = await invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                {
                    // A request no route matches goes on to the next middleware (the static files), as Web API's OWIN adapter does.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && request.Properties.TryGetValue(System.Web.Http.Hosting.HttpPropertyKeys.NoRouteMatched, out var noRoute) && noRoute is bool && (bool)noRoute)
                    {
                        await next().ConfigureAwait(false);
                        return;
                    }
                    context.Response.StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers.Where(h => h.Key != "Transfer-Encoding"))
                    {
                        context.Response.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    if (response.Content != null)
                    {
                        foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Length"))
                        {
                            context.Response.Headers[header.Key] = string.Join(", ", header.Value);
                        }
                        await response.Content.CopyToAsync(context.Response.Body).ConfigureAwait(false);
                    }
                }
            });
        }

        private class NinjectDependencyResolver : IDependencyResolver
        {
            private readonly IKernel kernel;

            public NinjectDependencyResolver(IKernel kernel)
            {
                this.kernel = kernel;
            }

            public object GetService(Type serviceType)
            {
                // Web API asks for its own interfaces too: unbound ones are null, so its defaults serve.
                return serviceType.IsAbstract ? (kernel.GetBindings(serviceType).Any() ? kernel.TryGet(serviceType) : null) : kernel.TryGet(serviceType);
            }

            public IEnumerable<object> GetServices(Type serviceType)
            {
                var service = GetService(serviceType);
                return service == null ? Enumerable.Empty<object>() : new[] { service };
            }

            public IDependencyScope BeginScope()
            {
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}
