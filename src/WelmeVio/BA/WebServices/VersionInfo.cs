#region Using Directives

using WelmeVio.BA.ServiceProcess;
using WelmeVio.Config;
using WelmeVio.Custom;
using WelmeVio.Functional;
using WelmeVio.Licensing;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Web;

using IDesign.Helpers;
using IDesign.Threading;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace WelmeVio.BA.WebServices
{
	#region VersionInfo Class

	/// <summary>
	/// VersionInfo is a settings class for ensuring that a check on the version is not displayed twice if it has
	/// been dismissed.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Root)]
	public class VersionInfo : SettingsBase
	{
		#region Private Constant Fields

		[ObsoleteStaticSetting]
		private static string serviceURL;

		static VersionInfo ba = new VersionInfo("ba");
		static VersionInfo bamm = new VersionInfo("bamm");
		static VersionInfo baDesktop = new VersionInfo("badesktop");
		static VersionInfo kamino = new VersionInfo("kamino");
		static VersionInfo baWorkingFromHome = new VersionInfo("wfh");

		static VersionInfo current;
		#endregion

		#region Public Properties

		/// <summary>
		/// Get the PrineRex version info
		/// </summary>
		public static VersionInfo BA
		{
			get { return ba; }
		}
		/// <summary>
		/// Get the PrineRex for Microsoft Mail version info
		/// </summary>
		public static VersionInfo BAMM
		{
			get { return bamm; }
		}

		/// <summary>
		/// Get the PrineRex Desktop version info
		/// </summary>
		public static VersionInfo BADesktop
		{
			get { return baDesktop; }
		}

		/// <summary>
		/// Get version info for the WorkingFromHome VPN client
		/// </summary>
		public static VersionInfo WorkingFromHome
		{
			get { return baWorkingFromHome; }
		}

		/// <summary>
		/// Get the PrineRex Kamino version info
		/// </summary>
		public static VersionInfo Kamino
		{
			get { return kamino; }
		}

		public static VersionInfo Current
		{
			get { return current; }
		}

		/// <summary>
		/// Builds a new instance outside the shared static ones. Because the settings key comes
		/// from the product name, it still loads and saves the same stored dismissals as a shared
		/// instance with the same name.
		/// </summary>
		public static VersionInfo SpecificFetch(string baseProductName, bool beta)
		{
			return new VersionInfo(baseProductName, beta);
		}

		/// <summary>
		/// Skips the second fetch when the current product is bamm, so the same instance is not
		/// fetched twice at the same time.
		/// </summary>
		public static void UpdateCurrentAndBAMM()
		{
			current.UpdateContents();

			if (current != bamm)
			{
				bamm.UpdateContents();
			}
		}

		/// <summary>
		/// Static initializers run in textual order, so the five shared instances already exist
		/// when this picks one. An unknown product ID gets its own unshared instance.
		/// </summary>
		static VersionInfo()
		{
			switch (Software.Software.Instance.ProductID)
			{
				case "ba":
					current = ba;
					break;
				case "bamm":
					current = bamm;
					break;
				case "badesktop":
					current = baDesktop;
					break;
				case "kamino":
					current = kamino;
					break;
				case "wfh":
					current = baWorkingFromHome;
					break;
				default:
					current = new VersionInfo(Software.Software.Instance.ProductID);
					break;
			}
		}

		#endregion

		#region Private Fields

		[NonSetting]
		string productName;
		[KeySetting]
		string productNameKey;
		[Setting]
		bool includeLatest;
		[Setting]
		bool includeBeta;
		[Setting]
		Version dismissedUpgradeVersion;
		[Setting]
		Version dismissedLatestVersion;
		[Setting]
		Version dismissedStableVersion;
		[Setting]
		Version dismissedBetaVersion;

		[NonSetting]
		const string ProductNameBetaIdentifier = "-beta";
		[NonSetting]
		const string ProductNameLiveIdentifier = "-live";

		[NonSetting]
		bool started;
		[NonSetting]
		bool ended;
		[NonSetting]
		ProductInfo productInfo;
		[NonSetting]
		Version currentVersion;

		const int MaxRedirects = 5;
		#endregion

		#region Construction
		/// <summary>
		/// Ctor - By default don't include stable releases but include latest versions and upgrades.
		/// </summary>
		/// <param name="baseProductName">The base of the app name. eg BA</param>
		protected VersionInfo(string baseProductName) : this(baseProductName, false)
		{
		}

		/// <summary>
		/// ProductName has to be set before LoadSettings, because its setter builds productNameKey,
		/// and that key decides which stored settings are loaded. For example, "ba" on a live build
		/// gives the key "&lt;full type name&gt;.ba-live".
		/// </summary>
		protected VersionInfo(string baseProductName, bool beta)
		{
			ProductName = baseProductName;

			var betaStatus = BetaVersion.Instance;
			// If the process runs as a beta build, every instance uses the "-beta" name, whatever
			// the beta argument says.
			if (betaStatus.IsBetaVersion || beta)
			{
				ProductName += ProductNameBetaIdentifier;
			}
			else
			{
				ProductName += ProductNameLiveIdentifier;
			}

			LoadSettings();
		}

		#endregion

		#region Public Properties

		public event EventHandler VersionInfoReturned;

		/// <summary>
		/// ProductName is the name to show and the identifier in the XML service the full build name eg BA-Version2-special 
		/// </summary>
		public string ProductName
		{
			get { return productName; }
			set
			{
				productName = value;
				// GetType() is the runtime type, so a derived class would store its settings under
				// its own key.
				productNameKey = $"{GetType().FullName}.{productName}";
			}
		}

		/// <summary>
		/// Returns true if the version information fetching thread has started
		/// </summary>
		public bool Started
		{
			get { return started; }
		}

		/// <summary>
		/// Returns true if the version information fetching thread has returned with information - may be empty
		/// </summary>
		public bool Ended
		{
			get { return ended; }
		}

		/// <summary>
		/// Returns true if any of the products in this instance are empty
		/// </summary>
		public bool IsEmpty
		{
			get { return productInfo == null; }
		}

		/// <summary>
		/// Returns the productInfo aggregate of all products in this instance
		/// </summary>
		public ProductInfo ProductInfo
		{
			get { return productInfo; }
		}

		///<summary>Format of the critical message all critical messages will follow</summary>
		public string CriticalMessageFormat
		{
			get
			{
				if (IsEmpty)
				{
					return null;
				}
				return productInfo.CriticalMessageFormat;
			}
		}
		#endregion

		public Version GetCurrentVersion()
		{
			if (currentVersion == null)
			{
				// Cached after the first call, so a change to the preferences version is not seen
				// until the process restarts.
				currentVersion = new Version(BasicPreferences.GetInstance().InternalVersion);
			}
			return currentVersion;
		}

		/// <summary>
		/// Calling this method updates the underlying members with information about the latest versions.
		/// Calls to this method should be done from a background process as it accesses the web - the method
		/// makes a non-blocking call, and when the network returns with a result it will inform clients through the event
		/// VersionInfoReturned - which will happen in a thread context.
		/// The Started property will be set to true when a call to this method has been triggered.
		/// The Ended property will be set to true when the call to the method has returned (regardless of whether or
		/// not it returned a result)
		/// Results can be confirmed by examining the productInfo property
		/// </summary>
		public void UpdateContents()
		{
			//this method can (and is) called multiple times :(
			ended = false;
			started = true;

			BackgroundWorker bg = new BackgroundWorker();
			bg.DoWork += new DoWorkEventHandler(bg_DoWork);
			bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);
			bg.RunWorkerAsync(this.ProductName);
		}

		/// <summary>
		/// Will record the dismissal (if allowed) and persist the results to disk.
		/// Critical updates may not be dismissed.
		/// </summary>
		/// <param name="current"><see cref="Version"/> of the app excluding build number</param>
		/// <param name="dismissThisRelease">The <see cref="ProductInfoRelease"/> being dismissed by the user - cannot be empty</param>
		public void DismissReleaseAlert(Version current, ProductInfoRelease dismissThisRelease)
		{
			// A critical update is never recorded as dismissed, so GetAlertRelease keeps returning
			// it.
			if (dismissThisRelease.IsCriticalUpdate(current))
			{
				return;
			}

			switch (dismissThisRelease.Type)
			{
				case ProductInfoReleaseType.Upgrade:
					dismissedUpgradeVersion = dismissThisRelease.InternalVersion;
					break;
				case ProductInfoReleaseType.Latest:
					dismissedLatestVersion = dismissThisRelease.InternalVersion;
					break;
				case ProductInfoReleaseType.Stable:
					dismissedStableVersion = dismissThisRelease.InternalVersion;
					break;
				case ProductInfoReleaseType.Beta:
					dismissedBetaVersion = dismissThisRelease.InternalVersion;
					break;
			}

			// Saved even when the release type matched none of the cases, in which case nothing
			// has changed.
			SaveSettings();
		}

		/// <summary>
		/// Finds the new release for alerts based on preferences to include beta and latest releases and the current version
		/// </summary>
		/// <returns>The <see cref="ProductInfoRelease"/> to alert about or an empty object if no alert should be shown</returns>
		public Maybe<ProductInfoRelease> GetAlertRelease()
		{
			return GetAlertRelease(false, false);
		}

		/// <summary>
		/// Finds the release that is most suitable for alerting the user about based on preferences to show beta / latest releases
		/// and also whether the specific release has already been dismissed
		/// </summary>
		/// <param name="latestOrStableOnly">If true only looks for new latest or new stable releases - will not return upgrades</param>
		/// <param name="ignoreDismissed">If true will return a possibly dismissed release</param>
		/// <returns>Release that should be shown to the user or empty <see cref="ProductInfoRelease"/> if there is nothing new to show</returns>
		public Maybe<ProductInfoRelease> GetAlertRelease(bool latestOrStableOnly, bool ignoreDismissed)
		{
			// Returning null relies on Maybe's conversion from null to mean "no release"; callers
			// iterate the result and do not check for null.
			if (IsEmpty)
			{
				return null;
			}

			//which version number are we
			Version current = GetCurrentVersion();

			//A critical update trumps all
			foreach (ProductInfoRelease lat in productInfo.Get(ProductInfoReleaseType.Latest))
			{
				if (lat.IsCriticalUpdate(current))
				{
					return lat;
				}
				if (lat.IsUpdate(current))
				{
					// A latest release that is not considered stable is offered only when
					// includeLatest is set; critical updates skip this check because they are
					// returned above.
					if (lat.IsConsideredStable() || includeLatest)
					{
						if (ignoreDismissed || dismissedLatestVersion == null || dismissedLatestVersion < lat.InternalVersion)
						{
							return lat;
						}
					}
				}
			}

			//look at stable releases
			foreach (ProductInfoRelease sta in productInfo.Get(ProductInfoReleaseType.Stable))
			{
				if (sta.IsUpdate(current))
				{
					if (ignoreDismissed || dismissedStableVersion == null || dismissedStableVersion < sta.InternalVersion)
					{
						return sta;
					}
				}
			}

			//stop here if we are only interested in latest and stable releases
			if (latestOrStableOnly == false)
			{
				//If upgrade alert level is set, and if it's available, alert user
				foreach (ProductInfoRelease upg in productInfo.Get(ProductInfoReleaseType.Upgrade))
				{
					if (upg.IsUpdate(current))
					{
						// Upgrade dismissals compare only the major number. Dismissing 10.2 also
						// hides 10.5, but 11.0 is still shown.
						if (ignoreDismissed || dismissedUpgradeVersion == null || dismissedUpgradeVersion.Major < upg.InternalVersion.Major)
						{
							return upg;
						}
					}
				}

				if (includeBeta)
				{
					foreach (ProductInfoRelease bet in productInfo.Get(ProductInfoReleaseType.Beta))
					{
						if (bet.IsUpdate(current))
						{
							if (ignoreDismissed || dismissedBetaVersion == null || dismissedBetaVersion < bet.InternalVersion)
							{
								return bet;
							}
						}
					}
				}
			}
			return null;//no release matched;
		}

			/// <summary>
			/// Returns the latest version possibly taking into account the known collection of releases including those being shown to beta testers
			/// </summary>
			/// <returns><see cref="ProductInfoRelease"/> that is the latest version. In the event of empty results returns null</returns>
			/// <remarks>Not in the interface</remarks>
			public ProductInfoRelease GetLatestRelease()
		{
			if (IsEmpty)
			{
				return null;
			}

			// Prefers the first Latest release; if there is none, it falls back to the first
			// Stable one.
			foreach (ProductInfoRelease lat in productInfo.Get(ProductInfoReleaseType.Latest))
			{
				return lat;
			}

			//fallback to the stable - throw if no stable is specified which will make unit tests fail as per spec
			foreach (ProductInfoRelease lat in productInfo.Get(ProductInfoReleaseType.Stable))
			{
				return lat;
			}

			// Throws when neither a Latest nor a Stable release exists. The two GetLatest…
			// wrappers catch this and return an empty string.
			throw new InvalidDataException("No stable release");
		}

		/// <summary>
		/// Tries to get the <see cref="ProductInfoRelease"/> that matches the requested <paramref name="requestedType"/> (if present in the <see cref="productInfo"/>)
		/// and whose version matches <paramref name="requestedVersion"/>.
		/// </summary>
		/// <param name="requestedType">The <see cref="ProductInfoReleaseType"/> type of release to search for</param>
		/// <param name="requestedVersion">The version number in string form. For example String.Format("{0}.{1}.{2}.{3}", 14.5.3.432). The snippet is 
		/// exactly how the Microsoft .NET <see cref="Version"/> object models versioning numbers.</param>
		/// <returns>The <see cref="ProductInfoRelease"/> requested or null. Never throws an exception</returns>
		public ProductInfoRelease GetMatchingRelease(ProductInfoReleaseType requestedType, Version requestedVersion)
		{
			// Ensure that we have loaded the data from the website and that the specific version number is not empty / null
			if (IsEmpty || requestedVersion == null)
			{
				return null;
			}

			// Iterate through the collection of products in search of the requested specific version
			foreach (ProductInfoRelease pi in productInfo.Get(requestedType))
			{
				if (pi.InternalVersion == requestedVersion)
				{
					return pi;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the internal version of productInfo. Returns an empty string in the event of an empty collection.
		/// </summary>
		/// <returns>Latest internal version number in string form if possible otherwise returns empty string</returns>
		public string GetLatestInternalVersion()
		{
			if (!IsEmpty)
			{
				try
				{
					string version = GetLatestRelease().InternalVersion.ToString();
					while (version.EndsWith(".0"))
					{
						version = version.Substring(0, version.Length - 2);
					}
					return version;
				}
				catch { }
			}
			return string.Empty;
		}

		/// <summary>
		///Returns the display version of productInfo. Returns an empty string in the event of an empty collection.
		/// </summary>
		/// <returns>Latest display name as a string, or an empty string</returns>
		public string GetLatestDisplayVersion()
		{
			if (!IsEmpty)
			{
				try
				{
					return GetLatestRelease().DisplayVersion;
				}
				catch { }
			}
			return string.Empty;
		}

		public bool IsNewVersionAvailable(out string versionName)
		{
			versionName = string.Empty;

			// latestOrStableOnly and ignoreDismissed are both true, so this reports a latest or
			// stable update even after the user dismissed it, and never reports upgrades or betas.
			foreach (ProductInfoRelease lat in GetAlertRelease(true, true))
			{
				versionName = lat.DisplayVersion;
				return true;
			}

			return false;
		}

		public void DownloadNewVersion(IWin32Window owner)
		{
			foreach (ProductInfoRelease lat in GetAlertRelease(true, true))
			{
				// The service is stopped and the application exits only if the browser actually
				// opened the download link.
				if (WebAddress.ShowInBrowser(lat.GetExeDownloadUrl().ToString(), owner, true))
				{
					try
					{
						BAService.StopPrineRexService();
						Application.Exit();
					}
					catch (Exception ex)
					{
						EventLog.LogError(ErrorLevel.Error, "Updgrade", "505", "Stop service/Console failed", ex,
							"PrineRex attempted to stop due to an upgrade request, but failed.");
					}
				}
			}
		}


		#region Private Methods

		private void OnVersionInfoReturned()
		{
			if (VersionInfoReturned != null)
			{
				// Raised on whatever thread runs RunWorkerCompleted. That is the UI thread only
				// when UpdateContents was called from one.
				VersionInfoReturned.UnsafeFire(this, new EventArgs());
			}
		}

		private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A null result means the fetch failed, hit the redirect limit, or returned nothing.
			// productInfo then keeps its previous value, and no event is raised.
			if (e.Result != null)
			{
				// Throws on the completion thread if the XML does not match what the reader
				// expects; ended is then left false.
				productInfo = ProductInfoReader.Read(new XmlNodeReader(((XmlDocument)e.Result).DocumentElement));
				ended = true;
				OnVersionInfoReturned();
			}

			ended = true;//always mark this as done
		}

		/// <summary>
		/// Responsible for fetching the XML document from the given web service over the network.
		/// As the network calls may be blocking this method should always be called from a background thread.
		/// The method expects the background task doesn't time-out (is using a consistent network timout)
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">This event has the message on network timeout properties</param>
		private void bg_DoWork(object sender, DoWorkEventArgs e)
		{
			string productName = (string)e.Argument;

			e.Result = null;

			//Check first if we're in debug mode
			bool debug = ConfigHelper.Default.IsDebug;
			string testVersionFilePath = Path.Combine(BasicPreferences.GetInstance().InstallationPath, "test_version.xml");

			// The local stub is used only in debug builds, and only for the main product's live
			// instance. Every other instance still queries the server.
			if (debug)
			{
				// then check whether a test_version.xml exists
				// we only want to run this once - if it does exist, don't request the version info from server
				if (productName == (Software.Software.Instance.IsKamino ? "kamino" : "ba") + ProductNameLiveIdentifier && File.Exists(testVersionFilePath))
				{
					XmlDocument stubResponse = new XmlDocument();

					using (StreamReader stubFile = new StreamReader(testVersionFilePath))
					{
						stubResponse.Load(stubFile);
					}

					e.Result = stubResponse;
					return;
				}
			}

			SendRequestAndProcessResponse(UrlBuilder.VersionInfo.ServiceUrl, e);
		}

		private void SendRequestAndProcessResponse(string url, DoWorkEventArgs e)
		{
			SendRequestAndProcessResponse(url, e, BuildLicencePostBody(), "POST", MaxRedirects);
		}

		private static string BuildLicencePostBody()
		{
			try
			{
				return LicenseInfo.GetLicenseTypeFields().ToPostBody(ProductManager.GetInstance().GetPrimaryProductKeyHash());
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, "Upgrade", "507", "Failed to determine licence details for the version check",
					ex, "PrineRex could not determine its licence details while checking for a newer version. The check still ran, and the website answered as it would have before.");
				return string.Empty;
			}
		}

		// Posts the licence information with the version request. Redirects are followed here rather than automatically,
		// so that a redirect which keeps the method re-posts the licence fields when it stays on the same site.
		private void SendRequestAndProcessResponse(string url, DoWorkEventArgs e, string licencePostBody, string httpMethod, int redirectsRemaining)
		{
			// The query is rebuilt for each hop from e.Argument, so every redirect target gets the
			// same product name and version appended after a "?". If Location already contains a
			// query, the result has a second "?".
			string productName = (string)e.Argument;

			productName = productName + "-" + HttpUtility.HtmlEncode(CustomBuild.Instance.Name);

			string checkQuery = productName + "&Version=" + CoreInfo.GetVersion();
			string webAddress = url + "?" + checkQuery;

			HttpWebRequest request = (HttpWebRequest)WebRequestFactory.Create(webAddress, true);
			// Redirects are followed by hand, so each hop can decide whether to send the licence
			// body again.
			request.AllowAutoRedirect = false;
			request.Referer = string.Empty;
			request.Method = httpMethod;
			if (httpMethod == "POST")
			{
				request.ContentType = "application/x-www-form-urlencoded";
				// Disabled so the body is sent immediately rather than waiting for a 100 Continue
				// reply.
				request.ServicePoint.Expect100Continue = false;
			}
			// The 30 s limit applies to each hop, so with five redirects the whole check can take
			// about three minutes.
			request.Timeout = 30000;

			if (ProductConfig.UseCredsForWebRequests)
			{
				request.Credentials = WebProxySettings.GetBUIOrDefaultCredentials(request.RequestUri);
			}

			//Use the request url as fallback for error checking
			string responseFromUrl = null;
			HttpWebResponse webResponse = null;
			try
			{
				if (httpMethod == "POST")
				{
					// Send the licence details along with the product name
					byte[] postBytes = Encoding.UTF8.GetBytes(licencePostBody ?? string.Empty);
					request.ContentLength = postBytes.Length;
					using (Stream requestStream = request.GetRequestStream())
					{
						requestStream.Write(postBytes, 0, postBytes.Length);
					}
				}

				webResponse = (HttpWebResponse)request.GetResponse();

				// A redirect never fills in e.Result; only the final non-redirect response does,
				// through the recursive call.
				if (RedirectPolicy.IsRedirect(webResponse.StatusCode))
				{
					string redirectUrl = webResponse.Headers["Location"];

					// The first request has 5 remaining, so up to five redirects are followed and
					// the sixth is refused.
					if (redirectsRemaining <= 0)
					{
						EventLog.LogError(ErrorLevel.Error, "Upgrade", "508", "Too many redirects fetching latest version info",
							string.Format("PrineRex stopped checking for a newer version after following {0} redirects. The last was to {1}.", MaxRedirects, redirectUrl));
						return;
					}

					Uri redirectTarget;
					// The body is re-sent only if the method is kept, the Location header resolves
					// against the current URI, and the host and scheme rules pass; otherwise the
					// next hop is a GET with no body.
					bool resendsBody = RedirectPolicy.FollowsWithSameMethod(webResponse.StatusCode)
						&& Uri.TryCreate(request.RequestUri, redirectUrl, out redirectTarget)
						&& KeepsLicenceDestination(request.RequestUri, redirectTarget);
					string nextMethod = resendsBody ? httpMethod : "GET";
					string nextBody = resendsBody ? licencePostBody : string.Empty;

					// Do not dump the licence fields, which are on nextBody not here - that would only disclose them to someone collecting debug reports
					EventLog.LogDebug(EventLevel.Debug, "VersionInfo", string.Format("Redirecting to {0} after {1} as {2}, licence fields {3}",
						redirectUrl, (int)webResponse.StatusCode, nextMethod, string.IsNullOrEmpty(nextBody) ? "dropped" : "re-sent"));

					// Location is passed as given, not as the resolved redirectTarget. A relative
					// Location will therefore fail when the next request is created, and the catch
					// there logs it.
					SendRequestAndProcessResponse(redirectUrl, e, nextBody, nextMethod, redirectsRemaining - 1);
					return;
				}

				using (StreamReader strm = new StreamReader(webResponse.GetResponseStream()))
				{
					responseFromUrl = strm.ReadToEnd();
				}

				XmlDocument result = new XmlDocument();
				// Throws on a body that is not XML, such as an HTML error page. The catch logs the
				// raw text.
				result.LoadXml(responseFromUrl);

				e.Result = result;
			}
			catch (Exception ex)
			{
				EventLog.LogError(ErrorLevel.Error, "Upgrade", "506", "Failed to fetch latest version info", ex,
					string.Format("PrineRex attempted to contact the website to check for newer versions but failed - {0}. Request: {1}; Response: {2}",
								productName, webAddress, responseFromUrl));
			}
			finally
			{
				// Closed in every case, including redirects. Leaving responses open would use up
				// the small per-host connection pool and make later requests wait until they time
				// out.
				if (webResponse != null)
				{
					webResponse.Close();
				}
			}
		}

		// The licence fields only go to the same host, over the same scheme and port or upgraded to https
		private static bool KeepsLicenceDestination(Uri from, Uri to)
		{
			// Compares hosts only, so a change between equivalent names, for example with or
			// without "www", counts as a different destination.
			if (!to.IsAbsoluteUri || !string.Equals(from.Host, to.Host, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (string.Equals(from.Scheme, to.Scheme, StringComparison.OrdinalIgnoreCase))
			{
				return from.Port == to.Port;
			}

			// Schemes differ at this point, so only a move to https is allowed, on any port. A
			// move from https to http is refused.
			return string.Equals(to.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
		}
		#endregion
	}

#endregion

	// How the version-check request's redirects are followed.
	internal static class RedirectPolicy
	{
		// RFC 7538 - used in place of 301 where the same method must be retained
		internal const int PermanentRedirect = 308;

		internal static bool IsRedirect(HttpStatusCode status)
		{
			return status == HttpStatusCode.MovedPermanently
				|| status == HttpStatusCode.Found
				|| status == HttpStatusCode.SeeOther
				|| status == HttpStatusCode.TemporaryRedirect
				|| status == (HttpStatusCode)PermanentRedirect;
		}

		// 303 is the one status that deliberately drops the method - RFC 7231 §6.4.4
		internal static bool FollowsWithSameMethod(HttpStatusCode status)
		{
			// 301 and 302 are included here, so the POST is kept on them too; only a 303 changes
			// it to a GET.
			return status != HttpStatusCode.SeeOther;
		}
	}

	#region ProductInfo Class
	[Serializable]
	public class ProductInfo
	{
		string productName;
		string buildName;
		Uri productHomePage;
		Uri versionHistoryPage;
		string criticalMessageFormat;
		List<ProductInfoRelease> releases;

		public string ProductName
		{
			get
			{
				return productName;
			}
		}

		public string BuildName
		{
			get
			{
				return buildName;
			}
		}

		public Uri ProductHomePage
		{
			get
			{
				return productHomePage;
			}
		}

		public Uri VersionHistoryPage
		{
			get
			{
				return versionHistoryPage;
			}
		}

		public string CriticalMessageFormat
		{
			get
			{
				return criticalMessageFormat;
			}
		}

		public IEnumerable<ProductInfoRelease> AllReleases
		{
			get
			{
				return releases;
			}
		}

		public ProductInfo(string productName, string buildName, Uri productHomePage, Uri versionHistoryPage, string criticalMessageFormat, IEnumerable<ProductInfoRelease> releases)
		{
			this.productName = productName;
			this.buildName = buildName;
			this.productHomePage = productHomePage;
			this.versionHistoryPage = versionHistoryPage;
			this.criticalMessageFormat = criticalMessageFormat;
			this.releases = new List<ProductInfoRelease>(releases);
		}

		/// <summary>
		/// Only the first release of the given type is returned, even when several are listed.
		/// </summary>
		public Maybe<ProductInfoRelease> Get(ProductInfoReleaseType type)
		{
			return releases.Find(release => release.Type == type);
		}
	}
	#endregion

}
