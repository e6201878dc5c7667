using WelmeVio.BA.Licensing.MOP.API;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.MOP;
using WelmeVio.BA.WebAPI.Services;
using System.Web.Http;
using System.Web.Http.Description;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.Custom;
using WelmeVio.Licensing;
using WelmeVio.Preferences;



namespace WelmeVio.BA.WebAPI.Controllers
{
	/// <summary>
	/// Controller responsible for licensing related api calls
	/// </summary>
	///
	public class LicensingController : ApiController
	{
		/// <summary>
		/// Both dependencies are supplied through the constructor, which keeps the controller free
		/// of any portal or client setup of its own.
		/// </summary>
		private readonly IMopService _mopService;
		private readonly IMopManagerApi _mopManager;

		#region Constructors
		/// <summary>
		/// Constructor responsible for creating a new instance of <see cref="LicensingController"/>
		/// </summary>
		/// <param name="mopService">The MOP service object.</param>
		/// <param name="mopManager">The mop manager.</param>
		public LicensingController(IMopService mopService, IMopManagerApi mopManager)
		{
			// The arguments are stored as given, with no null check here.
			_mopService = mopService;
			_mopManager = mopManager;
		}
		#endregion
		//-----------------Constructors-----------------//

		#region Api method implementations

		/// <summary>
		///	Retrieves the list of sites associated to a given client
		///	</summary>
		/// <param name="clientId">The given client's id</param>
		///	<returns>
		///	Returns the list of sites
		///	</returns>
		[Route("api/v1/licensing/get-sites/{clientId}")]
		[ResponseType(typeof(GetSitesResponse))]
		public IHttpActionResult GetSites(int clientId)
		{
			// The portal call is passed as a delegate, so the service decides how it is run and
			// how its outcome is handled; the second lambda turns a portal response into the API
			// response shape.
			var result = _mopService.SendMopRequest<MopGetSitesForClientResponse>(() => _mopManager.GetSites(clientId), 
				response => new GetSitesResponse
			{
				ClientId = response.ClientId,
				Sites = response.Sites
			});
            // Whatever SendMopRequest returns is sent with 200 OK, so any failure must be carried
            // inside that returned value.
            return Ok(result);
		}

		/// <summary>
		///	Authorizes the user to the MOP account
		///	</summary>
		/// <param name="parameters">A <see cref="AuthorizeParameters"/> instance. Its User and Pass properties must be properly initialized</param>
		///	<returns>
		///	Returns the list of clients
		///	</returns>
		[Route("api/v1/licensing/authorize")]
		[ResponseType(typeof(AuthorizeResponse))]
		[HttpPost]
		public IHttpActionResult Authorize(AuthorizeParameters parameters)
		{
			// This null check comes first so that a missing body is caught before User or Pass is
			// read inside the delegate.
			this.ValidateParameterNotNull(parameters, nameof(parameters));
			// Unlike GetSites, this call passes false as the final argument to SendMopRequest.
			var result = _mopService.SendMopRequest<MopAuthorizeResponse>(() => _mopManager.Authorize(parameters.User, parameters.Pass), 
				response => new AuthorizeResponse
			{
				Clients = response.Clients
			}, false);
			return Ok(result);
		}


		/// <summary>
		/// Registers current machine with SBMOB or adds it to an existing license
		///	</summary>
		/// <param name="parameters">A <see cref="RegisterParameters"/> instance. Its ClientId and SiteId properties must be properly initialized</param>
		///	<returns>
		///	A representation of the operation result.
		///	</returns>
		[Route("api/v1/licensing/register")]
		[ResponseType(typeof(OperationResult))]
		[HttpPost]
		public IHttpActionResult Register(RegisterParameters parameters)
		{
			// RegisterParameters must be non-null; ClientId and SiteId are forwarded to the portal
			// without further checks.
			this.ValidateParameterNotNull(parameters, nameof(parameters));
			// Any successful portal response is reduced to OperationResult.Success, and its
			// contents are not returned.
			var result = _mopService.SendMopRequest<MopResponse>(() => _mopManager.Register(parameters.ClientId, parameters.SiteId), response => OperationResult.Success);
			return Ok(result);
		}



		/// <summary>
		/// De registers the registered machine
		///	</summary>
		///	<returns>
		///	A representation of the operation result.
		///	</returns>
		[Route("api/v1/licensing/de-register")]
		[ResponseType(typeof(OperationResult))]
		[HttpPost]
		public IHttpActionResult DeRegister()
		{
			// DeRegister takes no input and passes false to SendMopRequest, the same as Authorize.
			var result = _mopService.SendMopRequest<MopResponse>(() => _mopManager.DeRegister(), response => OperationResult.Success, false);
			return Ok(result);
		}

		/// <summary>
		/// Adds a new client to the account's client list and registers the machine
		///	</summary>
		/// <param name="parameters">A <see cref="AddClientParameters"/> instance. Its Company name must be properly initialized</param>
		///	<returns>
		///	Returns the new client id and the client list
		///	</returns>
		[Route("api/v1/licensing/add-client")]
		[ResponseType(typeof(AddClientResponse))]
		[HttpPost]
		public IHttpActionResult AddClient(AddClientParameters parameters)
		{
			// The company name is forwarded as given; this controller does not check it for an
			// empty value.
			this.ValidateParameterNotNull(parameters, nameof(parameters));
			// The new client id and the refreshed client list come back together, so the caller
			// does not need a second request.
			var result = _mopService.SendMopRequest<MopAddClientResponse>(() => _mopManager.AddClient(parameters.Company), response => new AddClientResponse
			{
				Id = response.Id.ToString(),
				Clients = response.Clients
			}); ;
			return Ok(result);
		}

		/// <summary>
		/// Gets the current general information of a license registered with MOP
		///	</summary>
		///	<returns>
		///	Returns the license information
		///	</returns>
		[Route("api/v1/licensing/info")]
		[ResponseType(typeof(MopLicenseInfo))]
		[HttpGet]
		public IHttpActionResult Info()
		{
			// Unlike the other portal calls, Info calls the manager directly rather than through
			// SendMopRequest.
			var response = _mopManager.Info();
			return Ok(response);
		}

		/// <summary>
		/// Adds a new site to a specified client
		///	</summary>
        /// <param name="parameters">A <see cref="AddSiteParameters"/> instance. Its ClientId and SiteName properties must be properly initialized</param>
		///	<returns>
		///	Returns the new site id and the sites list
		///	</returns>
		[Route("api/v1/licensing/add-site")]
		[ResponseType(typeof(AddSiteResponse))]
		[HttpPost]
		public IHttpActionResult AddSite(AddSiteParameters parameters)
		{
			// The site name is forwarded as given; the portal response supplies the new id and the
			// refreshed list of sites.
			this.ValidateParameterNotNull(parameters, nameof(parameters));
			var result = _mopService.SendMopRequest<MopAddSiteResponse>(() => _mopManager.AddSite(parameters.ClientId, parameters.SiteName), response => new AddSiteResponse
			{
				SiteId = response.SiteId,
				Sites = response.Sites
			});
			return Ok(result);
		}

		/// <summary>
		/// Evaluates a license for activating
		///	</summary>
        /// <param name="parameters">A <see cref="EvaluateParameters"/> instance. Its EvaluationKey property must be properly initialized</param>
		///	<returns>
		///	A representation of the operation result
		///	</returns>
		[Route("api/v1/licensing/evaluate")]
		[ResponseType(typeof(EvaluateResponse))]
		[HttpPost]
		public IHttpActionResult Evaluate(EvaluateParameters parameters)
		{
			// The body must not be null before the evaluation key is read.
			this.ValidateParameterNotNull(parameters, nameof(parameters));
			// The result of the call is discarded, so the response is always Success unless
			// SendMopRequest throws.
			_mopService.SendMopRequest(() => _mopManager.Evaluate(parameters.EvaluationKey), false);
			return Ok(OperationResult.Success);
		}

        /// <summary>
        /// Gets the generla collected license informations.
        ///	</summary>
        ///	<returns>
        ///	A LicenseInfo object
        ///	</returns>
        [Route("api/v1/licensing/generalinfo")]
        [ResponseType(typeof(LicenseInfo))]
        public IHttpActionResult GetGeneralLicenseInfo()
        {
            // Built entirely from local state with no portal call, so this works even when MOP is
            // disabled or the machine is not registered.
            var info = new LicenseInfo
            {
                IsBeta = BetaVersion.Instance.IsBetaVersion,
                BetaExpiry = BetaVersion.Instance.BetaExpiry,
                BuildVersionNumber = BasicPreferences.GetInstance().VersionNumber,
                IsMOPEnabled = CustomBuild.Instance.MOPEnabled,
            };

            // There is no verb attribute on this action, so its HTTP method is chosen by Web API
            // convention from the "Get" prefix.
            return Ok(info);

        }

        #endregion //-----------------Api methods-----------------
    }
}
