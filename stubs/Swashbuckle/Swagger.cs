// Stands in for Swashbuckle for ASP.NET Web API (Swashbuckle.Swagger and Swashbuckle.Application; no
// package registry serves it here): the swagger document built from Web API's ApiExplorer, the schema
// registry, the operation and document filters, and EnableSwagger/EnableSwaggerUi, which map
// swagger/docs/{apiVersion} (the JSON document) and swagger/ui/index (a page listing the operations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Swashbuckle.Swagger;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Swagger
{
    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public class Info
    {
        public string version;
        public string title;
    }

    public class Schema
    {
        public string type;
        public string format;
        [JsonProperty("$ref")]
        public string @ref;
        public Schema items;
        public IList<string> @enum;
        public IDictionary<string, Schema> properties;
    }

    public class Parameter
    {
        public string name;
        public string @in;
        public bool required;
        public Schema schema;
    }

    public class Response
    {
        public string description;
        public Schema schema;
    }

    public class Operation
    {
        public IList<string> tags;
        public string summary;
        public string operationId;
        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
    }

    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation patch;
    }

    public class SwaggerDocument
    {
        public string swagger = "2.0";
        public Info info;
        public string host;
        public string basePath;
        public IDictionary<string, PathItem> paths;
        public IDictionary<string, Schema> definitions;
    }

    /// <summary>Schemas of the types the document names; classes are kept once under definitions.</summary>
    public class SchemaRegistry
    {
        private readonly bool describeAllEnumsAsStrings;

        public SchemaRegistry(bool describeAllEnumsAsStrings)
        {
            this.describeAllEnumsAsStrings = describeAllEnumsAsStrings;
            Definitions = new SortedDictionary<string, Schema>();
        }

        public IDictionary<string, Schema> Definitions { get; }

        public Schema GetOrRegister(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(Guid) || type == typeof(Uri) || type == typeof(char)) return new Schema { type = "string" };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return new Schema { type = "string", format = "date-time" };
            if (type == typeof(TimeSpan)) return new Schema { type = "string" };
            if (type == typeof(bool)) return new Schema { type = "boolean" };
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte) || type == typeof(uint) || type == typeof(ushort) || type == typeof(sbyte)) return new Schema { type = "integer", format = "int32" };
            if (type == typeof(long) || type == typeof(ulong)) return new Schema { type = "integer", format = "int64" };
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) return new Schema { type = "number" };
            if (type.IsEnum) return describeAllEnumsAsStrings ? new Schema { type = "string", @enum = Enum.GetNames(type) } : new Schema { type = "integer", format = "int32" };
            if (type == typeof(object)) return new Schema { type = "object" };
            if (type.IsArray) return new Schema { type = "array", items = GetOrRegister(type.GetElementType()) };
            var enumerable = type.GetInterfaces().Concat(new[] { type }).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null && !typeof(IDictionary<string, object>).IsAssignableFrom(type)) return new Schema { type = "array", items = GetOrRegister(enumerable.GetGenericArguments()[0]) };
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(type)) return new Schema { type = "object" };

            var id = type.IsGenericType ? type.Name.Split('`')[0] + "[" + string.Join(",", type.GetGenericArguments().Select(a => a.Name)) + "]" : type.Name;
            if (!Definitions.ContainsKey(id))
            {
                var schema = new Schema { type = "object", properties = new SortedDictionary<string, Schema>() };
                Definitions[id] = schema;
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                {
                    if (property.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).Any()) continue;
                    schema.properties[property.Name] = GetOrRegister(property.PropertyType);
                }
            }
            return new Schema { @ref = "#/definitions/" + id };
        }
    }
}

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title = "";
        internal Func<IEnumerable<ApiDescription>, ApiDescription> ConflictingActionsResolver;
        internal bool EnumsAsStrings;
        internal readonly List<string> XmlCommentsPaths = new List<string>();
        internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();
        internal readonly List<Func<IOperationFilter>> OperationFilters = new List<Func<IOperationFilter>>();

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void ResolveConflictingActions(Func<IEnumerable<ApiDescription>, ApiDescription> conflictingActionsResolver)
        {
            ConflictingActionsResolver = conflictingActionsResolver;
        }

        public void DescribeAllEnumsAsStrings(bool camelCase = false)
        {
            EnumsAsStrings = true;
        }

        public void IncludeXmlComments(string filePath)
        {
            XmlCommentsPaths.Add(filePath);
        }

        public void DocumentFilter<T>() where T : IDocumentFilter, new()
        {
            DocumentFilters.Add(() => new T());
        }

        public void OperationFilter<T>() where T : IOperationFilter, new()
        {
            OperationFilters.Add(() => new T());
        }

        /// <summary>The document of the API the configuration's ApiExplorer describes.</summary>
        internal SwaggerDocument BuildDocument(HttpConfiguration httpConfiguration, HttpRequestMessage request)
        {
            var apiExplorer = httpConfiguration.Services.GetApiExplorer();
            var registry = new SchemaRegistry(EnumsAsStrings);
            var operationFilters = OperationFilters.Select(f => f()).ToList();
            var paths = new SortedDictionary<string, PathItem>();
            foreach (var group in apiExplorer.ApiDescriptions.GroupBy(d => d.HttpMethod.Method + " " + d.RelativePath.Split('?')[0]))
            {
                var description = group.Count() > 1 && ConflictingActionsResolver != null ? ConflictingActionsResolver(group) : group.First();
                var path = "/" + description.RelativePath.Split('?')[0];
                if (!paths.TryGetValue(path, out var pathItem)) paths[path] = pathItem = new PathItem();
                var operation = CreateOperation(description, registry);
                foreach (var filter in operationFilters) filter.Apply(operation, registry, description);
                switch (description.HttpMethod.Method.ToUpperInvariant())
                {
                    case "GET": pathItem.get = operation; break;
                    case "PUT": pathItem.put = operation; break;
                    case "POST": pathItem.post = operation; break;
                    case "DELETE": pathItem.delete = operation; break;
                    case "PATCH": pathItem.patch = operation; break;
                }
            }
            var document = new SwaggerDocument
            {
                info = new Info { version = Version, title = Title },
                host = request.RequestUri.Authority,
                basePath = "/",
                paths = paths,
                definitions = registry.Definitions,
            };
            foreach (var filter in DocumentFilters.Select(f => f())) filter.Apply(document, registry, apiExplorer);
            return document;
        }

        private static Operation CreateOperation(ApiDescription description, SchemaRegistry registry)
        {
            var action = description.ActionDescriptor;
            var operationAttribute = action.GetCustomAttributes<SwaggerOperationAttribute>().FirstOrDefault();
            var operation = new Operation
            {
                tags = operationAttribute?.Tags ?? new[] { action.ControllerDescriptor.ControllerName },
                operationId = operationAttribute?.OperationId ?? action.ControllerDescriptor.ControllerName + "_" + action.ActionName,
                summary = description.Documentation,
                parameters = description.ParameterDescriptions.Select(p => new Parameter
                {
                    name = p.Name,
                    @in = p.Source == ApiParameterSource.FromBody ? "body" : description.RelativePath.Contains("{" + p.Name + "}") ? "path" : "query",
                    required = p.ParameterDescriptor != null && !p.ParameterDescriptor.IsOptional,
                    schema = p.ParameterDescriptor != null ? registry.GetOrRegister(p.ParameterDescriptor.ParameterType) : null,
                }).ToList(),
                responses = new SortedDictionary<string, Response>(),
            };
            foreach (var response in action.GetCustomAttributes<SwaggerResponseAttribute>())
            {
                operation.responses[response.StatusCode.ToString()] = new Response { description = response.Description ?? ((HttpStatusCode)response.StatusCode).ToString(), schema = response.Type != null ? registry.GetOrRegister(response.Type) : null };
            }
            if (operation.responses.Count == 0)
            {
                var type = description.ResponseDescription.ResponseType ?? description.ResponseDescription.DeclaredType;
                operation.responses["200"] = new Response { description = "OK", schema = type != null && type != typeof(void) ? registry.GetOrRegister(type) : null };
            }
            return operation;
        }
    }

    public class SwaggerUiConfig
    {
        internal bool ValidatorEnabled = true;

        public void DisableValidator()
        {
            ValidatorEnabled = false;
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration httpConfiguration;
        private readonly SwaggerDocsConfig docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfiguration, SwaggerDocsConfig docsConfig)
        {
            this.httpConfiguration = httpConfiguration;
            this.docsConfig = docsConfig;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            var uiConfig = new SwaggerUiConfig();
            configure?.Invoke(uiConfig);
            httpConfiguration.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null, new SwaggerHandler(request =>
            {
                var document = docsConfig.BuildDocument(httpConfiguration, request);
                var html = new StringBuilder();
                html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(document.info.title)).Append("</title></head><body><h1>")
                    .Append(WebUtility.HtmlEncode(document.info.title)).Append("</h1><p><a href=\"/swagger/docs/").Append(document.info.version).Append("\">swagger/docs/").Append(document.info.version).Append("</a></p><ul>");
                foreach (var path in document.paths)
                {
                    foreach (var operation in new[] { Tuple.Create("GET", path.Value.get), Tuple.Create("PUT", path.Value.put), Tuple.Create("POST", path.Value.post), Tuple.Create("DELETE", path.Value.delete), Tuple.Create("PATCH", path.Value.patch) }.Where(o => o.Item2 != null))
                    {
                        html.Append("<li>").Append(operation.Item1).Append(' ').Append(WebUtility.HtmlEncode(path.Key)).Append(" - ").Append(WebUtility.HtmlEncode(operation.Item2.summary ?? "")).Append("</li>");
                    }
                }
                html.Append("</ul></body></html>");
                return new StringContent(html.ToString(), Encoding.UTF8, "text/html");
            }));
        }

        internal HttpContent Document(HttpRequestMessage request)
        {
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            return new StringContent(JsonConvert.SerializeObject(docsConfig.BuildDocument(httpConfiguration, request), settings), Encoding.UTF8, "application/json");
        }
    }

    internal class SwaggerHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpContent> content;

        public SwaggerHandler(Func<HttpRequestMessage, HttpContent> content)
        {
            this.content = content;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = content(request), RequestMessage = request });
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfiguration, Action<SwaggerDocsConfig> configure = null)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure?.Invoke(docsConfig);
            var enabled = new SwaggerEnabledConfiguration(httpConfiguration, docsConfig);
            httpConfiguration.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerHandler(enabled.Document));
            return enabled;
        }
    }
}
