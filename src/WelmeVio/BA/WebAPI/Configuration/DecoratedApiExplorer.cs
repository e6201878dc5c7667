/*
 * Wraps another Web API IApiExplorer and, on each read of ApiDescriptions, returns a copy of its
 * descriptions with GET-only descriptions added by reflection. Types in the loaded assemblies
 * tagged "IApiExplorer" act as controllers. Each of their non-public instance methods becomes an
 * action routed by the RoutePrefix and Route attributes. Each type tagged with a controller's type
 * name becomes a model entry under that prefix. ConfigureSignalRDocumentation installs it in place
 * of the configuration's explorer. Model entries store their type on the action descriptor for
 * SwaggerOperationFilter, and nothing is cached between reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Text;

namespace WelmeVio.BA.WebAPI.Configuration
{
    internal class DecoratedApiExplorer : IApiExplorer
    {
        private readonly IApiExplorer _wrappedApiExplorer;
        private readonly HttpConfiguration _httpConfiguration;
        private string _virtualControllerName = "Other endpoints";

        public DecoratedApiExplorer(IApiExplorer wrappedApiExplorer, HttpConfiguration httpConfiguration, string virtualControllerName)
        {
            _wrappedApiExplorer = wrappedApiExplorer;
            _httpConfiguration = httpConfiguration;
            if (!virtualControllerName.IsNullOrWhiteSpace())
            {
                _virtualControllerName = virtualControllerName;
            }
        }

        public Collection<ApiDescription> ApiDescriptions
        {
            get
            {
                // The wrapped explorer may cache its collection; additions go to a copy so they
                // do not repeat on later reads of this property.
                var apiDescriptions = new Collection<ApiDescription>((_wrappedApiExplorer?.ApiDescriptions ?? new Collection<ApiDescription>()).ToList());
                // The assembly scan runs again on every read, so types from assemblies loaded
                // later appear on the next read.
                CustomizeApiDescriptions(apiDescriptions);
                return apiDescriptions;
            }
        }

        private IApiExplorer ApiExplorer
        {
            get { return _wrappedApiExplorer; }
        }

        private void CustomizeApiDescriptions(Collection<ApiDescription> apiDescriptions)
        {
            // Types tagged with this literal are treated as controllers; models are tagged with a
            // controller's type name instead.
            string apiTag = "IApiExplorer";

            // Get all the types tagged for the API explorer.
            var controllers = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTaggedTypes(apiTag))
                .ToList();

            // Add virtual API descriptions for each controller.
            controllers.ForEach(controllerType => { AddControllerDescription(apiDescriptions, controllerType); });
        }

        private void AddControllerDescription(Collection<ApiDescription> apiDescriptions, Type controllerType)
        {
            // A Category attribute, when present, names the controller in the documentation; e.g.
            // [Category("Notifications")] on a type named Foo gives "Notifications", and without
            // it "Foo".
            string controllerName = controllerType.GetCustomAttribute<CategoryAttribute>()?.Category
                                    ?? controllerType.Name;
            var controllerDescriptor = new HttpControllerDescriptor(_httpConfiguration, controllerName, controllerType);

            // Create a virtual API description for each controller method.
            foreach (var methodInfo in controllerType.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                AddActionDescription(apiDescriptions, controllerDescriptor, methodInfo);
            }

            // Add documentation for models tagged with the controller name.
            AddModelsDocumentation(apiDescriptions, controllerDescriptor, controllerType);
         }

        private void AddActionDescription(Collection<ApiDescription> apiDescriptions, HttpControllerDescriptor controllerDescriptor, MethodInfo methodInfo)
        {
            var actionDescriptor = new ReflectedHttpActionDescriptor(controllerDescriptor, methodInfo);
            var apiDescription = new ApiDescription
                                     {
                                         Documentation = GetApiDocumentation(actionDescriptor) + "<br><b>Returns:</b><br>" +
                                                            GetApiResponseDocumentation(actionDescriptor),
                                         HttpMethod = HttpMethod.Get,
                                         RelativePath = PathHandler.RemoveLeadingDirectorySeparator(GetMethodRelativeRoutePath(controllerDescriptor, methodInfo)),
                                         ActionDescriptor = actionDescriptor
                                     };

            apiDescription.SupportedResponseFormatters.Add(new JsonMediaTypeFormatter());
            apiDescription.SupportedRequestBodyFormatters.Add(new JsonMediaTypeFormatter());

            var responseDescriptor = CreateResponseDescription(actionDescriptor);
            (WelmeVio.Ralledex.ReflectionExtensions.GetMember(apiDescription, ad => ad.ResponseDescription) as PropertyInfo).SetValue(apiDescription, responseDescriptor);

            apiDescriptions.Add(apiDescription);
        }

        private string GetApiDocumentation(HttpActionDescriptor actionDescriptor)
        {
            // The provider is read from the configuration's services on each call; with none
            // registered the documentation stays null.
            var documentationProvider = _httpConfiguration.Services.GetDocumentationProvider();
            if (documentationProvider != null)
            {
                return documentationProvider.GetDocumentation(actionDescriptor);
            }

            return null;
        }

        private string GetApiResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            var documentationProvider = _httpConfiguration.Services.GetDocumentationProvider();
            if (documentationProvider != null)
            {
                return documentationProvider.GetResponseDocumentation(actionDescriptor);
            }

            return null;
        }

        private ResponseDescription CreateResponseDescription(HttpActionDescriptor actionDescriptor, Type responseType)
        {
            var responseDescriptor = new ResponseDescription
                                         {
                                             DeclaredType = responseType,
                                             ResponseType = responseType,
                                             Documentation = GetApiResponseDocumentation(actionDescriptor)
                                         };

            return responseDescriptor;
        }

        private ResponseDescription CreateResponseDescription(HttpActionDescriptor actionDescriptor)
        {
            // Only the first ResponseType attribute counts; without one, DeclaredType and
            // ResponseType are both null.
            var responseType = actionDescriptor
                       .GetCustomAttributes<ResponseTypeAttribute>()
                                .Select(attribute => attribute.ResponseType)
                                .FirstOrDefault();

            return CreateResponseDescription(actionDescriptor, responseType);
        }

        /// <summary>
        /// Model overload: documentation comes from WebApiConfig.DocumentationProvider, not the
        /// configuration services, and is null when that provider is unset.
        /// </summary>
        private ResponseDescription CreateResponseDescription(Type type)
        {
            var responseDescriptor = new ResponseDescription
                                     {
                                         DeclaredType = type,
                                         ResponseType = type,
                                         Documentation = WebApiConfig.DocumentationProvider?.GetDocumentation(type)
                                     };

            return responseDescriptor;
        }

        private string GetControllerRoutePrefix(HttpControllerDescriptor controllerDescriptor)
        {
            // An empty string when the controller type has no RoutePrefix attribute.
            return controllerDescriptor.ControllerType
                                        .GetCustomAttribute<RoutePrefixAttribute>()
                                        ?.Prefix ?? "";
        }

        private string GetMethodRelativeRoutePath(HttpControllerDescriptor controllerDescriptor, MethodInfo methodInfo)
        {
            string routePrefix = GetControllerRoutePrefix(controllerDescriptor);
            // With inherit: false, only a Route attribute declared on the method itself counts.
            // Prefix and template are joined with no separator, so the template must bring its
            // own; e.g. prefix "api/v1/rt" and template "/Notifications" give
            // "api/v1/rt/Notifications".
            string routeTemplate = methodInfo.GetCustomAttribute<RouteAttribute>(inherit: false)
                                        ?.Template ?? "";

            var url = $"{routePrefix}{routeTemplate}";

            return url;
        }

        private void AddModelsDocumentation(Collection<ApiDescription> apiDescriptions, HttpControllerDescriptor controllerDescriptor, Type controllerType)
        {
            // Models are looked up by the controller's type name, not its Category name; if there
            // are none, no model entries are added.
            var models = AppDomain.CurrentDomain.GetAssemblies()
                                  .SelectMany(assembly => assembly.GetTaggedTypes(controllerType.Name))
                                  .ToList();

            if (!models.Any())
            {
                return;
            }


            foreach (Type model in models)
            {
                try
                {
                    // A parameterless dynamic method returning the model type lets
                    // ReflectedHttpActionDescriptor report the model as the action's return type;
                    // the final true skips visibility checks.
                    var dynamicMethod = new System.Reflection.Emit.DynamicMethod(model.Name,
                        MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static,
                        CallingConventions.Standard, model, Type.EmptyTypes, model.Module, true);

                    var actionDescriptor = new ReflectedHttpActionDescriptor(controllerDescriptor, dynamicMethod);
                    // Lets SwaggerOperationFilter find the model type of this virtual action.
                    actionDescriptor.Properties[SwaggerConfig.VirtualGetActionPropertyName] = model;

                    var apiDescription = new ApiDescription
                                            {
                                                Documentation = WebApiConfig.DocumentationProvider?.GetDocumentation(model),
                                                HttpMethod = HttpMethod.Get,
                                                RelativePath = $"{PathHandler.RemoveLeadingDirectorySeparator(GetControllerRoutePrefix(controllerDescriptor))}/{model.Name}",
                                                ActionDescriptor = actionDescriptor
                                            };

                    apiDescription.SupportedResponseFormatters.Add(new JsonMediaTypeFormatter());
                    apiDescription.SupportedRequestBodyFormatters.Add(new JsonMediaTypeFormatter());

                    SetResponseDescriptor(apiDescription, CreateResponseDescription(model));

                    apiDescriptions.Add(apiDescription);
                }
                catch (Exception ex)
                {
                    // A failure for one model is logged and only that model is skipped; the loop
                    // goes on with the rest.
                    EventLog.LogError(ErrorLevel.Error, typeof(DecoratedApiExplorer).Name, "", "AddModelsDocumentation", ex);
                }
            }
        }

        /// <summary>
        /// Uses the same reflection route as AddActionDescription, because the ResponseDescription
        /// setter is not public.
        /// </summary>
        private void SetResponseDescriptor(ApiDescription apiDescription, ResponseDescription responseDescriptor)
        {
            (WelmeVio.Ralledex.ReflectionExtensions.GetMember(apiDescription, ad => ad.ResponseDescription) as PropertyInfo).SetValue(apiDescription, responseDescriptor);
        }
    }
}
