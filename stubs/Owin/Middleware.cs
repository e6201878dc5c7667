// Stands in for Katana's middleware packages (Microsoft.Owin.Cors, Microsoft.Owin.StaticFiles,
// Microsoft.Owin.FileSystems, Microsoft.Owin.Security.OAuth; no package registry serves them here):
// CORS headers and preflight answers, a file server over a folder, and the OAuth authorization server
// options the Web API's startup passes on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public ICorsPolicyProvider PolicyProvider { get; set; }
    }

    public interface ICorsPolicyProvider
    {
        Task<System.Web.Cors.CorsPolicy> GetCorsPolicyAsync(IOwinRequest request);
    }

    public class CorsPolicyProvider : ICorsPolicyProvider
    {
        public Func<IOwinRequest, Task<System.Web.Cors.CorsPolicy>> PolicyResolver { get; set; }

        public virtual Task<System.Web.Cors.CorsPolicy> GetCorsPolicyAsync(IOwinRequest request) => PolicyResolver(request);
    }
}

namespace System.Web.Cors
{
    /// <summary>Only the any-origin, any-header and any-method forms are kept.</summary>
    public class CorsPolicy
    {
        public bool AllowAnyOrigin { get; set; }
        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool SupportsCredentials { get; set; }
    }
}

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        /// <summary>The full path of a file or folder under the root, or null when it would leave the root.</summary>
        string GetFullPath(string subpath);
    }

    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = System.IO.Path.GetFullPath(root);
        }

        public string Root { get; }

        public string GetFullPath(string subpath)
        {
            var relative = (subpath ?? "").TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar);
            var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Root, relative));
            return fullPath.StartsWith(Root, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
    }
}

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        public FileExtensionContentTypeProvider()
        {
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
                { ".txt", "text/plain" }, { ".xml", "text/xml" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" },
                { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }, { ".pdf", "application/pdf" },
            };
        }

        public IDictionary<string, string> Mappings { get; }

        public bool TryGetContentType(string subpath, out string contentType)
        {
            return Mappings.TryGetValue(System.IO.Path.GetExtension(subpath) ?? "", out contentType);
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions
    {
        public IContentTypeProvider ContentTypeProvider { get; set; } = new FileExtensionContentTypeProvider();
    }

    public class FileServerOptions
    {
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }
        public PathString RequestPath { get; set; }
        public IFileSystem FileSystem { get; set; }
        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerProvider
    {
    }

    public class OAuthAuthorizationServerOptions
    {
        public OAuthAuthorizationServerProvider Provider { get; set; }

        /// <summary>The path of the token endpoint; without one the server issues no tokens.</summary>
        public PathString TokenEndpointPath { get; set; }
    }
}

namespace Owin
{
    public static class KatanaMiddlewareExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(async (context, next) =>
            {
                var origin = context.Request.Headers["Origin"];
                var policy = string.IsNullOrEmpty(origin) ? null : await options.PolicyProvider.GetCorsPolicyAsync(context.Request);
                if (policy == null || !policy.AllowAnyOrigin) { await next(); return; }
                // With credentials the origin is echoed; without, any origin is answered with "*".
                context.Response.Headers["Access-Control-Allow-Origin"] = policy.SupportsCredentials ? origin : "*";
                if (policy.SupportsCredentials) context.Response.Headers["Access-Control-Allow-Credentials"] = "true";
                var preflightMethod = context.Request.Headers["Access-Control-Request-Method"];
                if (context.Request.Method == "OPTIONS" && !string.IsNullOrEmpty(preflightMethod))
                {
                    if (policy.AllowAnyMethod) context.Response.Headers["Access-Control-Allow-Methods"] = preflightMethod;
                    var requestHeaders = context.Request.Headers["Access-Control-Request-Headers"];
                    if (!string.IsNullOrEmpty(requestHeaders) && policy.AllowAnyHeader) context.Response.Headers["Access-Control-Allow-Headers"] = requestHeaders;
                    context.Response.StatusCode = 204;
                    return;
                }
                await next();
            });
        }

        /// <summary>GET and HEAD of files under the request path are answered from the file system; the rest goes on.</summary>
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use(async (context, next) =>
            {
                PathString subpath;
                if ((context.Request.Method != "GET" && context.Request.Method != "HEAD") || !context.Request.Path.StartsWithSegments(options.RequestPath, out subpath))
                {
                    await next();
                    return;
                }
                var fullPath = options.FileSystem.GetFullPath(subpath.Value);
                if (fullPath != null && options.EnableDefaultFiles && Directory.Exists(fullPath))
                {
                    fullPath = new[] { "default.htm", "default.html", "index.htm", "index.html" }.Select(f => System.IO.Path.Combine(fullPath, f)).FirstOrDefault(File.Exists);
                }
                string contentType;
                if (fullPath == null || !File.Exists(fullPath) || !options.StaticFileOptions.ContentTypeProvider.TryGetContentType(fullPath, out contentType))
                {
                    await next();
                    return;
                }
                context.Response.StatusCode = 200;
                context.Response.ContentType = contentType;
                if (context.Request.Method == "GET")
                {
                    using (var file = File.OpenRead(fullPath))
                    {
                        await file.CopyToAsync(context.Response.Body);
                    }
                }
            });
        }

        /// <summary>The server answers only at its token endpoint; requests elsewhere go on.</summary>
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use((context, next) =>
            {
                PathString rest;
                if (options.TokenEndpointPath.HasValue && context.Request.Path.StartsWithSegments(options.TokenEndpointPath, out rest))
                {
                    // No grant this program offers is handled: the token request is refused.
                    context.Response.StatusCode = 400;
                    return context.Response.WriteAsync(System.Text.Encoding.UTF8.GetBytes("{\"error\":\"unsupported_grant_type\"}"));
                }
                return next();
            });
        }
    }
}
