using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using WelmeVio.BA.WebAPI.Configuration.AutoMapper;
using WelmeVio.BA.WebAPI.Helpers.CryptoSafeGuard;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.CryptoSafeGuard;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    /// <summary>
    /// CryptoSafeGuard Infection.
    /// </summary>
    public class CryptoSafeGuardInfectionController : ApiController
    {
        #region --- Constants ---

        /// <summary>
        /// Api route.
        /// </summary>
        private const string ApiRoute = "api/v1/CryptoSafeGuard/Infection";

        #endregion --- Constants ---

        #region --- Fields ---

        /// <summary>
        /// Infection information provider.
        /// </summary>
        private readonly ICryptoSafeGuardInfectionInfoProvider infectionInfoProvider;

        /// <summary>
        /// Mapper helper.
        /// </summary>
        private readonly IMapperHelper mapperHelper;

        #endregion --- Fields ---

        #region --- Init / Clean Up ---

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="infectionInfoProvider">Infection information provider.</param>
        public CryptoSafeGuardInfectionController(ICryptoSafeGuardInfectionInfoProvider infectionInfoProvider, IMapperHelper mapperHelper)
        {
            // Both dependencies are stored as given; this constructor does not check them for
            // null.
            this.infectionInfoProvider = infectionInfoProvider;
            this.mapperHelper = mapperHelper;
        }

        #endregion --- Init / Clean Up ---

        #region --- Methods ---

        /// <summary>
        /// Get infection summary.
        /// </summary>
        /// <param name="applyWhitelist">(Optional, default: false) If false no whitelisting is applied, meaning that the result may contain false-positive results. If true files/folders in CCCKEEP folder are categorized as whitelisted and not as infected.</param>
        [Route(ApiRoute + "/Summary")]
        [ResponseType(typeof(CryptoSafeGuardInfectionSummary))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard infection summary.", typeof(CryptoSafeGuardInfectionSummary))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetInfectionSummary([FromUri]bool applyWhitelist = false)
        {
            // The provider applies the whitelist choice; this action only passes the flag through
            // and wraps the result in a 200 response.
            return Ok(infectionInfoProvider.GetInfectionSummary(applyWhitelist));
        }

        /// <summary>
        /// Get all infection files.
        /// </summary>
        /// <param name="applyWhitelist">(Optional, default: false) If false no whitelisting is applied, meaning that the result may contain false-positive results. If true files/folders in CCCKEEP folder are categorized as whitelisted and not as infected.</param>
        /// <param name="maxFilesPerFolder">(Optional, default: 500) The maximum number of infected files per folder that are returned by the service (passing 0 returns all infected files). If set there is a summary resource (SummaryResourceName property) included that informs the client about files that weren't included in the Resources collection.</param>
        [Route(ApiRoute + "/Files")]
        [ResponseType(typeof(TreeNodes))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard infection files.", typeof(TreeNodes))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetInfectionFiles([FromUri]bool applyWhitelist = false, [FromUri]int maxFilesPerFolder = CryptoSafeGuardProfile.DefaultMaxFilesPerFolder)
        {
            // An empty directory stands for the root ("/"). This lets the root listing and the
            // per-directory route share one code path and the same defaults.
            return GetInfectionFiles(string.Empty, applyWhitelist, maxFilesPerFolder);
        }

        /// <summary>
        /// Get infection files for the specified directory.
        /// </summary>
        /// <param name="directory">(Optional) Directory to list files for. Defaults to "/".</param>
        /// <param name="applyWhitelist">(Optional, default: false) If false no whitelisting is applied, meaning that the result may contain false-positive results. If true files/folders in CCCKEEP folder are categorized as whitelisted and not as infected.</param>
        /// <param name="maxFilesPerFolder">(Optional, default: 500) The maximum number of infected files per folder that are returned by the service (passing 0 returns all infected files). If set there is a summary resource (SummaryResourceName property) included that informs the client about files that weren't included in the Resources collection.</param>
        [Route(ApiRoute + "/Files/{*directory}", Name = "CryptoSafeGuardInfectionFilesRoute")]
        [ResponseType(typeof(TreeNodes))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard infection files for the specified directory.", typeof(TreeNodes))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetInfectionFiles(string directory, [FromUri]bool applyWhitelist = false, [FromUri]int maxFilesPerFolder = CryptoSafeGuardProfile.DefaultMaxFilesPerFolder)
        {
            // Whitelisting is applied here, when entries are read. The per-folder file limit is
            // not applied here; it only reaches the mapping step below.
            CryptoSafeGuardInfectionEntryCollection infectionEntryCollection = infectionInfoProvider.GetInfectionInfo(directory, applyWhitelist);

            // The request's UrlHelper and the caller's options go to the mapper together. Whatever
            // the mapping produces from them reflects the same applyWhitelist and
            // maxFilesPerFolder values. maxFilesPerFolder is not range-checked in this method: 0
            // is documented as "all files", and negative values pass through unchanged.
            TreeNodes treeNodes = mapperHelper.Map<TreeNodes>(infectionEntryCollection, Url, new CryptoSafeGuardInfectionFilesQueryParameters() { ApplyWhitelist = applyWhitelist, MaxFilesPerFolder = maxFilesPerFolder });

            // The mapped tree is returned as is, with no further filtering or paging in the
            // controller.
            return Ok(treeNodes);
        }

        #endregion --- Methods ---
    }
}
