/*
 * Serves version information for a machine and downloads installer MSIs on request. A GET builds a
 * response from the preferences, the release lists in VersionInfo and the last downloaded
 * installer recorded on WebService.Instance. A routed response whose internal version has major
 * number 8 has its push version fields rewritten. A PUT resolves a release's MSI URL and starts an
 * asynchronous WebClient download. Its progress and completion handlers update the shared
 * theStatus entry keyed by the request ID, which FillOngoingStatus reads back, and a successful
 * download replaces the recorded installer details that later GETs report as the push fields.
 */
using RemoteInstall = WelmeVio.SupportedApplications.RemoteInstall;
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using WelmeVio.BA.WebServices;
using WelmeVio.WebServices;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using WelmeVio.Preferences;
using WelmeVio.WebServices.Api;
using WelmeVio.Web;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Licensing;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebServices.Api
{
    public class VersionManagementInfoService : AsynchronousRoutableRestServiceBase<VersionManagementInfo, VersionManagementInfoResponse, DownloadProgress>
    {
        /// <summary>
        /// Localized text stored as the status entry's error message when a download is cancelled.
        /// </summary>
        [LocalizedSetting]
        private static string lsTheOperationWasCancelled = "The operation was cancelled";

        /// <summary>
        /// Builds the resource link for a machine by putting the MachineId, converted to a string,
        /// into a request DTO.
        /// </summary>
        static public Link Link(MachineId machineId)
        {
            return new VersionManagementInfo { MachineId = (string)machineId }.GetLink();
        }

        protected override RestServiceBase<VersionManagementInfo, VersionManagementInfoResponse>.HelperBase RestServiceHelper { get { return new Helper(); } }

        protected sealed override VersionManagementInfoResponse PerformGet(VersionManagementInfo request)
        {
            // With Ping set, this blocks until the ping of the machine's site completes, before
            // any version data is read.
            if (request.Ping)
                WebService.Instance.PingSiteOfMachine(request.GetMachineId()).Wait();
            BasicPreferences thePrefs = BasicPreferences.GetInstance();
            VersionInfo ourVerInfo = VersionInfo.Current;
            VersionInfo bammVerInfo = VersionInfo.BAMM;
            // A standalone install reports only the BAMM side: its own version fields come from
            // the preferences, and the BAMM release list gets the installed version, so its
            // messages and critical flags are computed against it.
            if (WebService.Instance.IsStandalone)
            {
                return new VersionManagementInfoResponse
                {
                    Info = new VersionManagementInfo
                    {
                        BAMMVersion = thePrefs.VersionNumber,
                        BAMMInternalVersion = thePrefs.InternalVersion,
                        LatestAvailableBAMMInternalVersion = bammVerInfo.GetLatestInternalVersion(),
                        LatestAvailableBAMMVersion = bammVerInfo.GetLatestDisplayVersion(),
                        IsBetaVersion = BetaVersion.Instance.IsBetaVersion,
                        BAMM = MkVersionProductInfo(bammVerInfo.ProductInfo, new Version(thePrefs.InternalVersion))
                    }
                };
            }
            else 
            {
                // Otherwise the installed preference version goes to the PrineRex fields and the
                // BA release list. BAMM gets no current version, so every BAMM release comes back
                // with IsCritical false. The Push fields echo the installer details recorded by
                // wc_DownloadFileCompleted.
                return new VersionManagementInfoResponse
                {
                    Info = new VersionManagementInfo
                    {
                        PrineRexVersion = thePrefs.VersionNumber,
                        PrineRexInternalVersion = thePrefs.InternalVersion,
                        LatestAvailableInternalVersion = ourVerInfo.GetLatestInternalVersion(),
                        LatestAvailableVersion = ourVerInfo.GetLatestDisplayVersion(),
                        LatestAvailableBAMMInternalVersion = bammVerInfo.GetLatestInternalVersion(),
                        LatestAvailableBAMMVersion = bammVerInfo.GetLatestDisplayVersion(),
                        PushVersion = WebService.Instance.DownloadedInstallerVersion,
                        PushInternalVersion = WebService.Instance.DownloadedInstallerInternalVersion,
                        PushFilePath = WebService.Instance.DownloadedInstallerPath,
                        IsBetaVersion = BetaVersion.Instance.IsBetaVersion,
                        BA = MkVersionProductInfo(ourVerInfo.ProductInfo, new Version(thePrefs.InternalVersion)),
                        BAMM = MkVersionProductInfo(bammVerInfo.ProductInfo, null)
                    }
                };
            }
        }

        protected sealed override VersionManagementInfoResponse FilterRoutedResponse(VersionManagementInfoResponse response)
        {
            // All three push fields must be present; if any is missing there is nothing to
            // correct, and the base filter is skipped as well.
            if (response.Info.PushFilePath.IsNullOrEmpty() || response.Info.PushInternalVersion.IsNullOrEmpty() || response.Info.PushVersion.IsNullOrEmpty())
            {
                // Nothing to modify
                EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", "No download reported - not interfering");
                return response;
            }

            Version biVer = null;
            // Only a parsable internal version whose major number is 8 gets its push fields
            // changed; other major numbers and unparsable versions fall through to the base
            // filter.
            if (Version.TryParse(response.Info.PrineRexInternalVersion, out biVer))
            { 
                if (biVer.Major == 8)
                {
                    // Downgrade detected
                    string pushMSIFilename = System.IO.Path.GetFileName(response.Info.PushFilePath);
                    EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("V8 SC detected ({0}) - modifying PUSH data for MSI {1}", biVer.ToString(), pushMSIFilename));
                    // First choice is the BA release whose MSI URL ends with the pushed file name,
                    // found by a plain suffix comparison on the URL's string form. That release
                    // supplies both version strings, with the internal version already in three
                    // parts from MkVersionProductRelease.
                    foreach (var release in response.Info.BA.Releases)
                    {
                        if (release.MSIDownloadUrl.ToString().EndsWith(pushMSIFilename))
                        {
                            // Found it
                            EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Adjusted version {0}/{1} to {2}/{3} for {4}", response.Info.PushInternalVersion, response.Info.PushVersion, release.InternalVersion, release.DisplayVersion, pushMSIFilename));
                            response.Info.PushInternalVersion = release.InternalVersion;
                            response.Info.PushVersion = release.DisplayVersion;
                            return response;
                        }
                    }

                    // Didn't fina a match - try to work it out
                    EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("No matching release info for {0} - determining from filename", pushMSIFilename));
                    var parts = pushMSIFilename.Split(new[] { '_', '.' });
                    // A name like PrineRex_14_2_500.msi splits on '_' and '.' into five parts,
                    // so fewer than five means the name has no usable version and the response is
                    // returned unchanged.
                    if (parts.Length >= 5)
                    {
                        // PrineRex_14_2_500.msi -> MSI version 14.2.500
                        int majorNo;
                        // parts[1] and parts[2] give the major and minor numbers; a non-numeric
                        // value leaves the response unchanged.
                        if (!int.TryParse(parts[1], out majorNo))
                        {
                            EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Not a valid major number: {0}", parts[1]));
                            return response;
                        }
                        int minorNo;
                        if (!int.TryParse(parts[2], out minorNo))
                        {
                            EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Not a valid minor number: {0}", parts[2]));
                            return response;
                        }
                        // Only the first character of parts[3] becomes the revision number. For
                        // PrineRex_14_2_500.msi, r is "5", so the internal version becomes
                        // 14.2.5999 (5 * 1000 + 999), while the display version keeps the full
                        // 14.2.500.
                        var r = parts[3].Substring(0,1);
                        int revNo;
                        if (!int.TryParse(r, out revNo))
                        {
                            EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Not a valid revision number: {0}", r));
                            return response;
                        }
                        response.Info.PushInternalVersion = $"{majorNo}.{minorNo}.{revNo * 1000 + 999}";
                        response.Info.PushVersion = $"{majorNo}.{minorNo}.{parts[3]}";
                        EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Adjusted version to {0}/{1} for {2}", response.Info.PushInternalVersion, response.Info.PushVersion, pushMSIFilename));
                    }
                    // Inside the major 8 branch the response is returned without the base filter,
                    // whether or not a version was adjusted.
                    return response;
                }
            }
            else
            {
                // Not playing with us
                EventLog.LogDebug("VersionManagementInfoService", "FilterRoutedResponse", String.Format("Invalid BA internal version number '{0}' in response", response.Info.PrineRexInternalVersion));

            }

            return base.FilterRoutedResponse(response);
        }


        /// <summary>
        /// With no product info, the names come from Software and CustomBuild and the release list
        /// is empty rather than null. Otherwise every release in AllReleases is converted with the
        /// same current version and critical message format.
        /// </summary>
        static public VersionProductInfo MkVersionProductInfo(ProductInfo productInfo, Version current)
        {
            if (productInfo == null)
            {
                return new VersionProductInfo
                {
                    ProductName = Software.Software.Instance.ProductName,
                    BuildName = Custom.CustomBuild.Instance.Name,
                    ProductHomePage = null,
                    VersionHistoryPage = null,
                    Releases = new System.Collections.Generic.List<VersionProductRelease>()
                };
            }
            else
            {
                return new VersionProductInfo
                {
                    ProductName = productInfo.ProductName,
                    BuildName = productInfo.BuildName,
                    ProductHomePage = productInfo.ProductHomePage,
                    VersionHistoryPage = productInfo.VersionHistoryPage,
                    Releases = new List<ProductInfoRelease>(productInfo.AllReleases).ConvertAll(delegate (ProductInfoRelease pir) { return MkVersionProductRelease(pir, current, productInfo.CriticalMessageFormat); })
                };
            }
        }

        /// <summary>
        /// Maps one release to its DTO; current is passed to GetMessage and also decides
        /// IsCritical.
        /// </summary>
        static public VersionProductRelease MkVersionProductRelease(ProductInfoRelease pir, Version current, string criticalMessageFormat)
        {
            Uri upgradePage = null;
            // When several pages are yielded the last one is kept; when none are, the field stays
            // null.
            foreach (var page in pir.UpgradeProtectionInfoPage)
            {
                upgradePage = page; // last one wins
            }
            return new VersionProductRelease
            {
                Type = pir.Type,
                InternalVersion = pir.InternalVersion.ToString(3), // Major.Minor.Revision
                DisplayVersion = pir.DisplayVersion,
                ReleaseDate = pir.ReleaseDate,
                ReleaseNotesPage = pir.ReleaseNotesPage,
                Message = pir.GetMessage(current, criticalMessageFormat),
                UpgradeProtectionInfoPage = upgradePage,
                ExeDownloadUrl = pir.GetExeDownloadUrl(),
                MSIDownloadUrl = pir.GetMSIDownloadUrl(),
                IsCritical = current != null && pir.IsCriticalUpdate(current)
            };
        }        

        /// <summary>
        /// Copies the percentage stored by wc_DownloadProgressChanged for this request ID into the
        /// request for the ongoing-status reply.
        /// </summary>
        protected override VersionManagementInfo FillOngoingStatus(VersionManagementInfo request)
        {
            request.PercentComplete = theStatus[new StatusIDType(request.ID)].PercentComplete;
            return request;
        }

        /// <summary>
        /// Passed as the WebClient user state so that each event handler can find the request's
        /// status entry and the local file to delete or record.
        /// </summary>
        class DownloadData
        {
            public VersionManagementInfo Request { get; set; }
            public string LocalFile { get; set; }
        }

        /// <summary>
        /// Returns null when the version string does not parse or when VersionInfo.Current has no
        /// matching release. PerformPut turns null into a 400 error, and the completion handler
        /// then uses the requested string instead.
        /// </summary>
        private ProductInfoRelease GetMatchingRelease(ProductInfoReleaseType releaseType, string requestedVersion)
        {
            ProductInfoRelease productRelease = null;
            Version requestedVersionParsed = null;
            if (Version.TryParse(requestedVersion, out requestedVersionParsed))
            {
                productRelease = VersionInfo.Current.GetMatchingRelease(releaseType, requestedVersionParsed);
            }
            return productRelease;
        }

        /// <summary>
        /// Only starts the download and returns; the outcome arrives later through the WebClient
        /// events.
        /// </summary>
        protected override void PerformPut(VersionManagementInfo request)
        {
            StatusIDType id = new StatusIDType(request.ID);
            try
            {
                Uri exeUri;
                // An empty or whitespace RequestedVersion means the latest release, and
                // RequestedReleaseType is then not used.
                if (string.IsNullOrWhiteSpace(request.RequestedVersion))
                {
                    EventLog.LogDebug("VersionDownload", "No specific version requested", "using default URI");
                    exeUri = VersionInfo.Current.GetLatestRelease().GetMSIDownloadUrl();
                    EventLog.LogDebug("VersionDownload", "No specific version requested", String.Format("Default download URI is {0}", exeUri.ToString()));
                }
                else
                {
                    EventLog.LogDebug("VersionDownload", "Specific version requested", String.Format("Type = {0}, Version = {1}", request.RequestedReleaseType, request.RequestedVersion));
                    ProductInfoRelease productRelease = GetMatchingRelease(request.RequestedReleaseType, request.RequestedVersion);
                    if (productRelease == null)
                    {
                        EventLog.LogDebug("VersionDownload", "Requested version not found", String.Format("RequestedVersion: {0}, RequestedReleaseType: {1}", request.RequestedVersion, request.RequestedReleaseType));
                        // This HttpError is not caught by either handler below, so it reaches the
                        // caller instead of being stored in the status entry.
                        throw new ServiceStack.Common.Web.HttpError(HttpStatusCode.BadRequest, "Requested version not found");
                    }
                    EventLog.LogDebug("VersionDownload", "Found requested version", String.Format("Type: {0}, Version: {1}", request.RequestedReleaseType, request.RequestedVersion));
                    exeUri = productRelease.GetMSIDownloadUrl();
                }

                EventLog.LogDebug("VersionDownload", "Download URI", String.Format("Using download URI '{0}'", exeUri.ToString()));

                // The local name is the last segment of the URL path, placed in the MSI store
                // folder. For example, a URL ending in PrineRex_14_2_500.msi gives that file name.
                // The same file name yields the same path, which the completion handler compares
                // to decide whether the old recorded file is deleted.
                string localFile = System.IO.Path.GetFileName(exeUri.AbsolutePath);
                string fnExe = System.IO.Path.Combine(RemoteInstall.RemoteInstallPaths.BAInstallerMSIStorePath, localFile);

                EventLog.LogDebug("VersionDownload", "Configured filename", String.Format("Downloaded filename is '{0}'", fnExe));
                var wc = Web.WebClientFactory.Create();
                // Both handlers are attached before the download starts, so no event is missed.
                wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                wc.DownloadProgressChanged +=wc_DownloadProgressChanged;

                try
                {
                    EventLog.LogDebug("VersionDownload", "Sending request");
                    // DownloadFileAsync returns at once; the DownloadData instance reaches both
                    // handlers as e.UserState.
                    wc.DownloadFileAsync(exeUri, fnExe, new DownloadData { Request = request, LocalFile = fnExe });
                }
                catch (Exception ex)
                {
                    // An error thrown while starting marks the entry Failed, and the inner
                    // exception's message is preferred when there is one.
                    theStatus[id].Progress = AsyncProgressState.Failed;
                    theStatus[id].ErrorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    EventLog.LogDebug("VersionDownload", "Async download failed", String.Format("Error: {0}", theStatus[id].ErrorMessage));
                }
            }
            catch (UriFormatException uFmtEx)
            {
                // A malformed download URL anywhere above also ends as a Failed entry rather than
                // an exception.
                theStatus[id].Progress = AsyncProgressState.Failed;
                theStatus[id].ErrorMessage = "Invalid PrineRex download URL: " + uFmtEx.Message;
                EventLog.LogDebug("VersionDownload", "URI error", String.Format("Error: {0}", theStatus[id].ErrorMessage));
            }
            // This is logged as soon as the download has been started, not when it finishes.
            EventLog.LogDebug("VersionDownload", "Request done");
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var data = (DownloadData)e.UserState;
            StatusIDType id = new StatusIDType(data.Request.ID);
            // This percentage is what FillOngoingStatus hands back to callers polling this request
            // ID.
            theStatus[id].PercentComplete = e.ProgressPercentage;
            EventLog.LogDebug("VersionDownload", "Download progress", String.Format("Requested version: {0}, type: {1} is {2}% done", data.Request.RequestedVersion, data.Request.RequestedReleaseType, e.ProgressPercentage));
        }

        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var data = (DownloadData)e.UserState;
            StatusIDType id = new StatusIDType(data.Request.ID);
            // Cancellation and errors both end as Failed and remove the partial file. Delete
            // errors are ignored, since the status has already been set.
            if (e.Cancelled)
            {
                theStatus[id].Progress = AsyncProgressState.Failed;
                theStatus[id].ErrorMessage = lsTheOperationWasCancelled;
                EventLog.LogDebug("VersionDownload", "Download complete", String.Format("Operation was cancelled, Type: {0}, Version: {1}", data.Request.RequestedReleaseType, data.Request.RequestedVersion));

                // Remove the local file
                try { System.IO.File.Delete(data.LocalFile); } catch { }
            }
            else if (e.Error != null)
            {
                theStatus[id].Progress = AsyncProgressState.Failed;
                theStatus[id].ErrorMessage = e.Error.Message;
                EventLog.LogDebug("VersionDownload", "Download failed", String.Format("Op failed, type: {0}, version: {1}, Error was: {2}", data.Request.RequestedReleaseType, data.Request.RequestedVersion, e.Error.Message));

                // Remove the local file
                try { System.IO.File.Delete(data.LocalFile); } catch { }
            }
            else // success
            {
                EventLog.LogDebug("VersionDownload", "Download complete OK", String.Format("Type: {0}, Version: {1}", data.Request.RequestedReleaseType, data.Request.RequestedVersion));

                // Delete previous downloaded file if applicable
                if (!String.IsNullOrEmpty(WebService.Instance.DownloadedInstallerPath) && WebService.Instance.DownloadedInstallerPath != data.LocalFile)
                {
                    try
                    {
                        EventLog.LogDebug("VersionDownload", "Removing old download", String.Format("Filename: {0}", WebService.Instance.DownloadedInstallerPath));
                        System.IO.File.Delete(WebService.Instance.DownloadedInstallerPath);
                    }
                    catch { }
                }

                // The release is looked up again in the same way PerformPut chose the URL, because
                // only the request travels with the download.
                var productReleaseInfo = string.IsNullOrWhiteSpace(data.Request.RequestedVersion) ? VersionInfo.Current.GetLatestRelease() : GetMatchingRelease(data.Request.RequestedReleaseType, data.Request.RequestedVersion);
                EventLog.LogDebug("VersionDownload", "Updating config with download details", String.Format("ProductReleaseInfo: DisplayVersion '{0}', InternalVersion '{1}', Type '{2}'", productReleaseInfo?.DisplayVersion, productReleaseInfo?.InternalVersion, productReleaseInfo?.Type));
                EventLog.LogDebug("VersionDownload", "Updating config with download details #2", String.Format("Downloaded installer version = {0}, internal version = {1}, path = {2}", productReleaseInfo != null ? productReleaseInfo.DisplayVersion : data.Request.RequestedVersion, data.Request.RequestedVersion, data.LocalFile));
                // If no release matches, the requested version string is used as the display
                // version.
                WebService.Instance.DownloadedInstallerVersion = productReleaseInfo != null ? productReleaseInfo.DisplayVersion : data.Request.RequestedVersion;
                // For a default download RequestedVersion is empty, so the stored internal version
                // comes from the latest release instead.
                WebService.Instance.DownloadedInstallerInternalVersion = string.IsNullOrWhiteSpace(data.Request.RequestedVersion) && productReleaseInfo != null ? productReleaseInfo.InternalVersion.ToString(3) : data.Request.RequestedVersion;
                // These three fields are what PerformGet reports as PushVersion,
                // PushInternalVersion and PushFilePath.
                WebService.Instance.DownloadedInstallerPath = data.LocalFile;
                WebService.Instance.SaveAsync(true);
                EventLog.LogDebug("VersionDownload", "Updated config contains", String.Format("Downloaded installer version = {0}, internal version = {1}, path = {2}", WebService.Instance.DownloadedInstallerVersion, WebService.Instance.DownloadedInstallerInternalVersion, WebService.Instance.DownloadedInstallerPath));

                // Finished is set only after the new details are stored, so a poller that sees it
                // also finds them on WebService.Instance.
                theStatus[id].Progress = AsyncProgressState.Finished;
            }
        }

        /// <summary>
        /// Enables caching of GET responses keyed on MachineId, with a new Helper created on each
        /// access and the CacheExpiry.VeryShort lifetime.
        /// </summary>
        public class Helper : RestServiceBase<VersionManagementInfo, VersionManagementInfoResponse>.HelperBase
        {
            public override bool CacheIsEnabled { get { return true; } }

            protected override IEnumerable<string> GetKeyFields(VersionManagementInfo request)
            {
                return CollectKeys(request.MachineId);
            }

            public override TimeSpan? CacheExpiryTimeSpan(VersionManagementInfo request)
            {
                return CacheExpiry.VeryShort;
            }
        }
    }
}
