/*
 * Reads and writes CryptoSafeGuard settings at a single route. The private property does the work.
 * Its getter maps the current basic preferences into a settings model on each access. Its setter
 * compares the incoming model with that snapshot and, only when they differ, copies it into the
 * preferences, saves them, and starts or stops the shield. Put rejects a null body and then
 * assigns through the property.
 */
using WelmeVio.BA.WebAPI.Configuration.AutoMapper;
using WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;
using WelmeVio.Preferences;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    public class CryptoSafeGuardSettingsController : ApiController
    {
        private const string ApiRoute = "api/v1/CryptoSafeGuard/Settings";

        private readonly IBasicPreferences basicPreferences;
        private readonly ICryptoSafeGuardShieldHelper shieldHelper;
        private readonly IMapperHelper mapperHelper;

        private CryptoSafeGuardSettings CryptoSafeGuardSettings
        {
            get
            {
                return mapperHelper.Map<CryptoSafeGuardSettings>(basicPreferences);
            }
            set
            {
                // The comparison uses a freshly mapped copy of the stored preferences, so a PUT
                // with unchanged values saves nothing and leaves the shield as it is.
                if (CryptoSafeGuardSettings.Equals(value))
                {
                    return;
                }

                // The construction context writes values into the existing preferences object.
                // Saving follows immediately, so the change is persisted before the shield is
                // started or stopped.
                mapperHelper.Map<IBasicPreferences>(value, new BasicPreferencesConstructionContext(basicPreferences));
                basicPreferences.SaveSettings();

                // The shield runs only when both flags are true; for example,
                // CryptoSafeGuardEnabled = true with ShieldEnabled = false stops it.
                if (value.CryptoSafeGuardEnabled && value.ShieldEnabled)
                {
                    shieldHelper.StartCryptoSafeGuardShield();
                }
                else
                {
                    shieldHelper.StopCryptoSafeGuardShield();
                }
            }
        }

        public CryptoSafeGuardSettingsController(IBasicPreferences basicPreferences, ICryptoSafeGuardShieldHelper shieldHelper, IMapperHelper mapperHelper)
        {
            this.basicPreferences = basicPreferences;
            this.shieldHelper = shieldHelper;
            this.mapperHelper = mapperHelper;
        }

        [Route(ApiRoute)]
        [ResponseType(typeof(CryptoSafeGuardSettings))]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard settings.", typeof(CryptoSafeGuardSettings))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            return Ok(CryptoSafeGuardSettings);
        }

        [Route(ApiRoute)]
        [Swashbuckle.Swagger.Annotations.SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "CryptoSafeGuard settings were updated.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Put([FromBody] CryptoSafeGuardSettings settings)
        {
            if (settings == null)
            {
                // Web API binds a missing or undeserializable body as null, which is answered here
                // with 400 before any preferences are touched.
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "Invalid request body.", ""));
            }

            CryptoSafeGuardSettings = settings;

            return Ok(OperationResult.Success);
        }
    }
}
