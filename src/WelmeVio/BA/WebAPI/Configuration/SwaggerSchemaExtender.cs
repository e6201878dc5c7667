/*
 * Adds to the Swagger schema every type in any loaded assembly tagged WebApiModel, so their
 * definitions appear even when no action references them; GetOrRegister keeps repeats from being
 * duplicated.
 */
using System;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace WelmeVio.BA.WebAPI.Configuration {
  public class SwaggerSchemaExtender : IDocumentFilter {
    public const string WebApiModelTag = "WebApiModel";

    public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer) {
      var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (var assembly in allAssemblies) {
        var newTypes = assembly.GetTaggedTypes(WebApiModelTag);
        foreach (var newType in newTypes) {
          schemaRegistry.GetOrRegister(newType);
        }
      }
    }
  }
}
