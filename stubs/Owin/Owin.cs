// Stands in for OWIN and Katana (the Owin and Microsoft.Owin packages, Microsoft.Owin.Hosting, .Cors,
// .StaticFiles, .FileSystems, .Security.OAuth; no package registry serves them here): the app builder
// and the pipeline of middleware the Web API's startup builds, a request context over HttpListener, and
// WebApp.Start, which listens with HttpListener on the start options' URLs and runs each request through
// the pipeline (404 when nothing in it answers). The request's user is the Windows principal that the
// sign-in stand-in (stubs/AccountManagement) gives for the credentials the listener received.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: it gets the request context and the rest of the pipeline.</summary>
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware);

        /// <summary>A builder for a branch of the pipeline, sharing these properties.</summary>
        IAppBuilder New();

        Func<IOwinContext, Task> Build();
    }

    public static class MapExtensions
    {
        /// <summary>Requests under the path go through the branch (with the path moved to PathBase); others go on.</summary>
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            var branchBuilder = app.New();
            configuration(branchBuilder);
            var branch = branchBuilder.Build();
            var match = new PathString(pathMatch);
            return app.Use((context, next) =>
            {
                PathString remaining;
                if (!context.Request.Path.StartsWithSegments(match, out remaining)) return next();
                var pathBase = context.Request.PathBase;
                var path = context.Request.Path;
                context.Request.PathBase = pathBase.Add(match);
                context.Request.Path = remaining;
                return branch(context).ContinueWith(t =>
                {
                    context.Request.PathBase = pathBase;
                    context.Request.Path = path;
                    t.GetAwaiter().GetResult();
                });
            });
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Func<IOwinContext, Func<Task>, Task>> middlewares = new List<Func<IOwinContext, Func<Task>, Task>>();

        public AppBuilder(IDictionary<string, object> properties)
        {
            Properties = properties;
        }

        public IDictionary<string, object> Properties { get; }

        public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware)
        {
            middlewares.Add(middleware);
            return this;
        }

        public IAppBuilder New()
        {
            return new AppBuilder(Properties);
        }

        public Func<IOwinContext, Task> Build()
        {
            Func<IOwinContext, Task> pipeline = context =>
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            };
            for (var i = middlewares.Count - 1; i >= 0; i--)
            {
                var middleware = middlewares[i];
                var next = pipeline;
                pipeline = context => middleware(context, () => next(context));
            }
            return pipeline;
        }
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value)
        {
            Value = string.IsNullOrEmpty(value) ? null : value;
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value = Value ?? "";
            var otherValue = (other.Value ?? "").TrimEnd('/');
            if (value.StartsWith(otherValue, StringComparison.OrdinalIgnoreCase) && (value.Length == otherValue.Length || value[otherValue.Length] == '/'))
            {
                remaining = new PathString(value.Substring(otherValue.Length));
                return true;
            }
            remaining = new PathString();
            return false;
        }

        public PathString Add(PathString other)
        {
            return new PathString((Value ?? "").TrimEnd('/') + other.Value);
        }

        public override string ToString()
        {
            return Value ?? "";
        }
    }

    public interface IOwinRequest
    {
        string Method { get; }
        Uri Uri { get; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        string QueryString { get; }
        NameValueHeaders Headers { get; }
        Stream Body { get; }
        IPrincipal User { get; set; }
        HttpListenerContext ListenerContext { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        WebHeaderCollection Headers { get; }
        Stream Body { get; }
        Task WriteAsync(byte[] data);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        IDictionary<string, object> Environment { get; }
    }

    /// <summary>Request headers by name, case-insensitive.</summary>
    public class NameValueHeaders
    {
        private readonly System.Collections.Specialized.NameValueCollection headers;

        public NameValueHeaders(System.Collections.Specialized.NameValueCollection headers)
        {
            this.headers = headers;
        }

        public string this[string name] => headers[name];

        public IEnumerable<string> Keys => headers.AllKeys;

        public string[] GetValues(string name) => headers.GetValues(name);
    }

    /// <summary>The context of one HttpListener request.</summary>
    public class OwinContext : IOwinContext
    {
        public OwinContext(HttpListenerContext listenerContext)
        {
            Request = new ListenerRequest(listenerContext);
            Response = new ListenerResponse(listenerContext.Response);
            Environment = new Dictionary<string, object>();
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        public IDictionary<string, object> Environment { get; }

        private class ListenerRequest : IOwinRequest
        {
            public ListenerRequest(HttpListenerContext context)
            {
                ListenerContext = context;
                Path = new PathString(context.Request.Url.AbsolutePath);
                Headers = new NameValueHeaders(context.Request.Headers);
                // The Windows sign-in the listener can't do here: credentials it received go to the
                // sign-in stand-in, which answers with a Windows principal for an account it knows.
                // (read from the header: the listener's own reading drops a "DOMAIN\" before the name).
                var authorization = context.Request.Headers["Authorization"];
                User = authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) ? SignIn(authorization.Substring(6).Trim()) : context.User;
            }

            private static IPrincipal SignIn(string credentials)
            {
                string nameAndPassword;
                try
                {
                    nameAndPassword = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(credentials));
                }
                catch (FormatException)
                {
                    return null;
                }
                var separator = nameAndPassword.IndexOf(':');
                return separator < 0 ? null : System.DirectoryServices.AccountManagement.AccountDirectory.LogOn(nameAndPassword.Substring(0, separator), nameAndPassword.Substring(separator + 1));
            }

            public HttpListenerContext ListenerContext { get; }
            public string Method => ListenerContext.Request.HttpMethod;
            public Uri Uri => ListenerContext.Request.Url;
            public PathString PathBase { get; set; }
            public PathString Path { get; set; }
            public string QueryString => ListenerContext.Request.Url.Query.TrimStart('?');
            public NameValueHeaders Headers { get; }
            public Stream Body => ListenerContext.Request.InputStream;
            public IPrincipal User { get; set; }
        }

        private class ListenerResponse : IOwinResponse
        {
            private readonly HttpListenerResponse response;

            public ListenerResponse(HttpListenerResponse response)
            {
                this.response = response;
            }

            public int StatusCode { get => response.StatusCode; set => response.StatusCode = value; }
            public string ContentType { get => response.ContentType; set => response.ContentType = value; }
            public WebHeaderCollection Headers => response.Headers;
            public Stream Body => response.OutputStream;

            public Task WriteAsync(byte[] data)
            {
                return response.OutputStream.WriteAsync(data, 0, data.Length);
            }
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    using global::Owin;

    public class StartOptions
    {
        public StartOptions()
        {
            Urls = new List<string>();
            Settings = new Dictionary<string, string>();
        }

        public IList<string> Urls { get; }

        public IDictionary<string, string> Settings { get; }
    }

    public static class WebApp
    {
        /// <summary>Listens on the options' URLs and serves them through the pipeline that TStartup.Configuration(IAppBuilder) builds; disposing stops it.</summary>
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var listener = new HttpListener();
            foreach (var url in options.Urls)
            {
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            }

            var traceSource = new TraceSource("HostingTraceSource", SourceLevels.Information);
            if (options.Settings.TryGetValue("traceoutput", out var traceOutput) && !string.IsNullOrEmpty(traceOutput))
            {
                var traceListener = new TextWriterTraceListener(new StreamWriter(new FileStream(traceOutput, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true }, "HostingTraceListener");
                Trace.Listeners.Add(traceListener);
                traceSource.Listeners.Add(traceListener);
            }

            var properties = new Dictionary<string, object>
            {
                ["System.Net.HttpListener"] = listener,
                ["host.TraceSource"] = traceSource,
            };
            var app = new AppBuilder(properties);
            var startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            var pipeline = app.Build();

            listener.Start();
            var host = new ListenerHost(listener, pipeline, traceSource);
            host.Run();
            return host;
        }

        private class ListenerHost : IDisposable
        {
            private readonly HttpListener listener;
            private readonly Func<IOwinContext, Task> pipeline;
            private readonly TraceSource traceSource;

            public ListenerHost(HttpListener listener, Func<IOwinContext, Task> pipeline, TraceSource traceSource)
            {
                this.listener = listener;
                this.pipeline = pipeline;
                this.traceSource = traceSource;
            }

            public void Run()
            {
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext listenerContext;
                        try
                        {
                            listenerContext = await listener.GetContextAsync().ConfigureAwait(false);
                        }
                        catch (Exception) when (!listener.IsListening)
                        {
                            return;
                        }
                        catch (HttpListenerException e)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, e.ToString());
                            continue;
                        }
                        var unused = Task.Run(() => Serve(listenerContext));
                    }
                });
            }

            private async Task Serve(HttpListenerContext listenerContext)
            {
                try
                {
                    await pipeline(new OwinContext(listenerContext)).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
                    try { listenerContext.Response.StatusCode = 500; } catch (InvalidOperationException) { }
                }
                try
                {
                    listenerContext.Response.Close();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException || e is InvalidOperationException || e is IOException)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, e.Message);
                }
            }

            public void Dispose()
            {
                listener.Stop();
                listener.Close();
            }
        }
    }
}
