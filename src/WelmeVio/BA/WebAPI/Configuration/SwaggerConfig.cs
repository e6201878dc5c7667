/*
 * Sets up Swagger documentation and its UI for the Web API. OwinConfig uses the overload that
 * takes its HttpConfiguration; the parameterless one targets GlobalConfiguration and turns off the
 * online spec validator.
 */
using System.Linq;
using Swashbuckle.Application;
using System.Web.Http;

namespace WelmeVio.BA.WebAPI.Configuration {
  public class SwaggerConfig {

    public static readonly string VirtualGetActionPropertyName = "VirtualGetAction";

    public const string CryptoSafeGuardTagName = "CryptoSafeGuard";

        public static void Register() {

            GlobalConfiguration.Configuration
                .EnableSwagger(c => c.SingleApiVersion("v1", "WelmeVio.BA.WebAPI"))
        .EnableSwaggerUi(c => {
          c.DisableValidator();
        });
    }

    public static void Register(HttpConfiguration config) {
      config.EnableSwagger(c => {
        c.SingleApiVersion("v1", "PrineRex Web API");
        // When several actions share a path and verb, only the first is documented.
        c.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());
        c.DescribeAllEnumsAsStrings(false);
        c.IncludeXmlComments(WebApiConfig.XmlCommentsFilePath);
        c.DocumentFilter<SwaggerSchemaExtender>();
        c.OperationFilter<SwaggerOperationFilter>();
      }).EnableSwaggerUi(y => {
      });
    }
  }
}
