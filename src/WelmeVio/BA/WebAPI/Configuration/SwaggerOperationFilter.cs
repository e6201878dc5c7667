/*
 * Swashbuckle operation filter that sets an operation's summary to the documentation of the model
 * type that DecoratedApiExplorer stores under SwaggerConfig.VirtualGetActionPropertyName.
 * Operations without that property, or without a WebApiConfig.DocumentationProvider, are left
 * unchanged.
 */
using System;
using System.Web.Http.Description;
using WelmeVio.BA.WebAPI.Models;
using Swashbuckle.Swagger;

namespace WelmeVio.BA.WebAPI.Configuration
{
    public class SwaggerOperationFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            Type modelType = null;
            if (apiDescription.ActionDescriptor.Properties.TryGetValue(SwaggerConfig.VirtualGetActionPropertyName, out var virtualModelType))
            {
                // A value under the key that is not a Type becomes null and is ignored.
                modelType = virtualModelType as Type;
            }

            if (modelType != null && WebApiConfig.DocumentationProvider != null)
            {
                var documentationProvider = WebApiConfig.DocumentationProvider;
                operation.summary = documentationProvider.GetDocumentation(modelType);
            }
        }
    }
}
