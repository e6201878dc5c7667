/*
 * Runs a fixed install sequence: optional uninstall, fetch a download URL, download, extract, show
 * a EULA, install, then cleanup. Each step is recorded as an activity in a collection, and cleanup
 * always runs. Subclasses supply the query URL, default URL, EULA file name, install and uninstall
 * logic, and can override any virtual step. Events let a UI bind the activity tree, approve the
 * EULA and report errors; they are raised on the thread that calls DownloadAndInstall. Cancel sets
 * a flag that is checked before each step and polled during the download. The download fields are
 * written by the WebClient completion callback and read by the polling loop in Step2_Download.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Threading;
using WelmeVio.Traverser;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications.SevenZip;
using WelmeVio.Data.Legacy;
using WelmeVio.Web;
using WelmeVio.Security;
using WelmeVio.IO;
using WelmeVio.Config;

namespace WelmeVio.BA.Windows.Forms
{
    /// <summary>
    /// This is a control that takes care of downloading the product from the RSS download feed, making sure there is enough
    /// space to download, and extract the product, display the EULA and extract it.  
    /// </summary>
    [Serializable]
    public abstract class DownloadInstaller : IInstaller
    {
        /// <summary>
        /// Activity keys used by a UI to recognise steps; the steps themselves fetch activities by
        /// index, so the order of the AddActivityAtomic calls must match the order the steps
        /// consume them.
        /// </summary>
        public readonly string UninstallActivityKey = "0";
        public readonly string GetURLActivityKey = "1";
        public readonly string DownloadActivityKey = "2";
        public readonly string UncompressActivityKey = "3";
        public readonly string DisplayEULAActivityKey = "4";
        public readonly string InstallActivityKey = "5";
        public readonly string CleanupActivityKey = "6";

        public delegate void ActivityTreeReadyEventHandler(Activity root);
        public delegate void ErrorInstallingEventHandler(String message, String stacktrace);
        public delegate bool ShowEULAEventHandler(String EULA);

        /// <summary>
        /// Descriptions given to the activities; they stay null unless a subclass sets them.
        /// </summary>
        protected String asGetURL;
        protected String asDownload;
        protected String asUncompress;
        protected String asDisplayEULA;
        protected String asInstall;
        protected String asUninstall;
        protected String asCleanup;

        /// <summary>
        /// Set by Cancel, possibly from another thread, and reset at the start of
        /// DownloadAndInstall.
        /// </summary>
        protected bool _cancelPending;
        /// <summary>
        /// Written by OnDownloadFileAsyncCompleted and read by the polling loop in Step2_Download.
        /// </summary>
        protected bool _downloadFinished;
        protected bool _downloadFailed;
        protected Exception _downloadError;

        /// <summary>
        /// URL to query for the download URL.
        /// </summary>
        public abstract string DownloadQueryUrl { get; }

        /// <summary>
        /// Default download URL to use if all else fails..
        /// </summary>
        public abstract string DefaultDownloadUrl { get; }

        /// <summary>
        /// Filename of the EULA to display if it can be located.
        /// </summary>
        public abstract string EULAPackageFileName { get; }

        public abstract bool IsInstalled { get; }

        /// <summary>
        /// Uninstall this product.
        /// </summary>
        protected abstract void Step0_Uninstall();

        /// <summary>
        /// once its been extracted, install it into the correct location.
        /// </summary>
        /// <param name="packagePath"></param>
        protected abstract bool Step5_Install(string packagePath);

        /// <summary>
        /// Passed to the extractor in Step3_ExtractPackage.
        /// </summary>
        public virtual bool ExtractFolders { get { return false; } }

        /// <summary>
        /// Is the product capable of uninstalling itself.  If IsInstalled returns false there will be no prompt regardless of capability.
        /// </summary>
        public virtual bool SupportsUninstall { get { return false; } }

        public event ShowEULAEventHandler ShowEULA;
        public event ErrorInstallingEventHandler ErrorInstalling;
        public event ActivityTreeReadyEventHandler ActivityTreeReady;

        public DownloadInstaller()
        {
        }

        /// <summary>
        /// Can this Installer be installed.  A fast generic validation to wake us out of the first step if theres some reason why it cant install.
        /// </summary>
        /// <param name="errorMessage">Target Error message - leave this blank and you'll just break out the first step silently</param>
        /// <returns>Whether it can be installed</returns>
        public virtual bool CanBeInstalled(out string errorMessage)
        {
            // Step2_Download calls this before downloading; a false return is thrown as an
            // ApplicationException carrying errorMessage, which DownloadAndInstall reports through
            // ErrorInstalling.
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Returns true only when every step succeeded and ValidateInstall agrees. A failing step
        /// ends its activity with Warning and skips the later steps. An exception ends the current
        /// activity with Warning, skips the rest, raises ErrorInstalling and returns false.
        /// </summary>
        public bool DownloadAndInstall(ActivityCollection rootCollection)
        {
            _cancelPending = false;

            if (rootCollection == null)
            {
                // A null collection is replaced, so the steps below always have activities to
                // index.
                rootCollection = new ActivityCollection("key", "description");
            }

            #region Init Activity Tree
            if (SupportsUninstall)
            {
                // Without uninstall support the tree has six activities, so index 0 belongs to the
                // URL step.
                rootCollection.AddActivityAtomic(UninstallActivityKey, asUninstall);
            }
            rootCollection.AddActivityAtomic(GetURLActivityKey, asGetURL);
            rootCollection.AddActivityAtomic(DownloadActivityKey, asDownload);
            rootCollection.AddActivityAtomic(UncompressActivityKey, asUncompress);
            rootCollection.AddActivityAtomic(DisplayEULAActivityKey, asDisplayEULA);
            rootCollection.AddActivityAtomic(InstallActivityKey, asInstall);
            rootCollection.AddActivityAtomic(CleanupActivityKey, asCleanup);

            // Raised before any step starts, so a UI can bind the whole tree up front.
            if (ActivityTreeReady != null) ActivityTreeReady(rootCollection);
            #endregion

            Activity activity = null;
            int activityIndex = 0;
            bool bSuccess = true;
            string localPath = null;
            string packagePath = null;

            try
            {
                #region Step 0: Uninstall
                if (SupportsUninstall && !_cancelPending)
                {
                    activity = rootCollection[activityIndex++];
                    activity.Start();

                    // check for existence of hints and update them to show install has begun.
                    if (IsInstalled)
                    {
                        Step0_Uninstall();
                        // IsInstalled is checked again after uninstalling; a product that is still
                        // installed marks the step Error without stopping the sequence.
                        if (IsInstalled)
                        {
                            activity.End(ActivityStatus.Error);
                        }
                        else
                        {
                            activity.End(ActivityStatus.Success);
                        }
                    }
                    else
                    {
                        activity.End(ActivityStatus.Skipped);
                    }
                }
                #endregion

                #region Step 1: Grab URL
                string url = String.Empty;
                activity = rootCollection[activityIndex++];
                activity.Start();
                if (!_cancelPending)
                {
                    // Step 1 never sets bSuccess; a cancelled run leaves url empty, and the later
                    // steps are skipped because they check the cancel flag too.
                    url = Step1_GetURL();
                    activity.End(ActivityStatus.Success);
                }
                else
                {
                    activity.End(ActivityStatus.Skipped);
                }
                #endregion

                #region Step 2: Download
                activity = rootCollection[activityIndex++];
                activity.Start();
                if (bSuccess && !_cancelPending)
                {
                    // localPath is set even on failure, so cleanup can delete a partial download.
                    bSuccess = Step2_Download(url, out localPath);
                    activity.End(bSuccess ? ActivityStatus.Success : ActivityStatus.Warning);
                }
                else
                {
                    activity.End(ActivityStatus.Skipped);
                }
                #endregion

                #region Step 3: Extract Package
                activity = rootCollection[activityIndex++];
                activity.Start();
                if (bSuccess && !_cancelPending)
                {
                    bSuccess = Step3_ExtractPackage(localPath, out packagePath);
                    activity.End(bSuccess ? ActivityStatus.Success : ActivityStatus.Warning);
                }
                else
                {
                    activity.End(ActivityStatus.Skipped);
                }
                #endregion

                #region Step 4: Display EULA
                activity = rootCollection[activityIndex++];
                activity.Start();
                if (bSuccess && !_cancelPending)
                {
                    bool bSkipped;
                    // A skipped EULA leaves bSuccess true, so installing goes ahead.
                    bSuccess = Step4_ShowEULA(packagePath, out bSkipped);
                    if (bSkipped)
                    {
                        activity.End(ActivityStatus.Skipped);
                    }
                    else
                    {
                        activity.End(bSuccess ? ActivityStatus.Success : ActivityStatus.Warning);
                    }
                }
                else
                {
                    activity.End(ActivityStatus.Skipped);
                }
                #endregion

                #region Step 5: Install
                activity = rootCollection[activityIndex++];
                activity.Start();
                if (bSuccess && !_cancelPending)
                {
                    bSuccess = Step5_Install(packagePath);
                    activity.End(bSuccess ? ActivityStatus.Success : ActivityStatus.Warning);
                }
                else
                {
                    activity.End(ActivityStatus.Skipped);
                }
                #endregion

                // ValidateInstall runs only when every step succeeded, because && short-circuits.
                return bSuccess && ValidateInstall(packagePath);
            }
            catch (Exception ex)
            {
                activity.End(ActivityStatus.Warning);

                // Stops one short of the last activity, which is cleanup and is handled in
                // finally. For example, with uninstall support there are 7 activities; a failure
                // during the download leaves activityIndex at 3, so 3, 4 and 5 are skipped and 6
                // is left for cleanup.
                for (; activityIndex < rootCollection.NumSubActivities - 1; activityIndex++)
                {
                    rootCollection[activityIndex].Start();
                    rootCollection[activityIndex].End(ActivityStatus.Skipped);
                }

                if (ErrorInstalling != null)
                {
                    ErrorInstalling(ex.Message, ex.StackTrace);
                }
                return false;
            }
            finally
            {
                #region Step 6: Cleanup
                // The return value is fixed before finally runs, so a cleanup failure shows only
                // as an Error status and never changes what DownloadAndInstall returns.
                activity = rootCollection[activityIndex++];
                activity.Start();
                bSuccess = Step6_Cleanup(localPath, packagePath);
                activity.End(bSuccess ? ActivityStatus.Success : ActivityStatus.Error);
                #endregion
            }
        }

        /// <summary>
        /// Cancel a DownloadAndInstall operation.
        /// </summary>
        public void Cancel()
        {
            _cancelPending = true;
        }

        #region Virtual Steps.

        protected virtual String Step1_GetURL()
        {
            // The query URL is tried up to three times; its response body is used as the download
            // URL without trimming. After three failures, or when DownloadQueryUrl is null or
            // empty, DefaultDownloadUrl is returned.
            int cTry = 0;

            String message = this.DownloadQueryUrl;
            while (!String.IsNullOrEmpty(message) && cTry < 3)
            {
                try
                {
                    WebRequest webRequest = WebRequestFactory.Create(message, true);
                    if (WelmeVio.Config.ProductConfig.UseCredsForWebRequests)
                    {
                        webRequest.Credentials = WebProxySettings.GetBUIOrDefaultCredentials(webRequest.RequestUri);
                    }

                    using (WebResponse response = webRequest.GetResponse())
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
                    cTry++;
                }
            }

            return this.DefaultDownloadUrl;
        }

        /// <summary>
        /// Download the package from the given URL to a temporary file.
        /// </summary>
        protected virtual bool Step2_Download(String url, out string localPath)
        {
            // localPath is empty when cancelled, and cleanup's delete of it is wrapped in a try.
            localPath = String.Empty;
            if (_cancelPending)
            {
                return false;
            }

            bool result = false;

            string error;
            if (!CanBeInstalled(out error))
            {
                throw new ApplicationException(error);
            }

            #region Download
            // Each run downloads to a new random temporary path.
            localPath = WelmeVio.Traverser.Path.GetRandomTempFilePath("DIF01").LogicalPath;

            // An empty or malformed URL throws here, and DownloadAndInstall catches it.
            Uri uri = new Uri(url);
            WebClient webClient = WebClientFactory.Create(uri, true);
            if (WelmeVio.Config.ProductConfig.UseCredsForWebRequests)
            {
                webClient.Credentials = WebProxySettings.GetBUIOrDefaultCredentials(uri);
            }

            try
            {
                // wait for download, don't freeze thread
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadFileAsyncCompleted);
                const int MAX_RETRIES = 3;
                // Each attempt resets the flags, starts an asynchronous download and polls every
                // 100 ms until the completion callback sets _downloadFinished. Cancellation is
                // forwarded once per attempt. The loop stops on cancel or success; otherwise it
                // retries, up to three attempts.
                for (int retries = MAX_RETRIES; retries > 0; retries--)
                {
                    _downloadFinished = false;
                    _downloadFailed = false;
                    bool bCancelSent = false;
                    webClient.DownloadFileAsync(uri, localPath);
                    // if cancel was requested, tell async method to cancel
                    // if async method is finished, exit
                    while (!_downloadFinished)
                    {
                        if (_cancelPending && !bCancelSent)
                        {
                            bCancelSent = true;
                            webClient.CancelAsync();
                        }
                        Thread.Sleep(100);
                    }
                    // if cancel was requested, exit method before continuing (exception will likely be thrown by async method)
                    if (_cancelPending)
                    {
                        break;
                    }
                    // exit when no errors, retry on error
                    if (!_downloadFailed)
                    {
                        break;
                    }
                }
            }
            finally
            {
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(OnDownloadFileAsyncCompleted);
                webClient.Dispose();
            }

            // After the retries, a failure with an error is rethrown instead of returned, so a
            // download that keeps failing reaches DownloadAndInstall's catch. A cancel returns
            // false.
            result = !_downloadFailed && !_cancelPending;
            if (!result && _downloadError != null && !_cancelPending)
            {
                throw _downloadError;
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Extract the package to a directory on disk.
        /// </summary>
        protected virtual bool Step3_ExtractPackage(string packagePath, out string packageDirectory)
        {
            // Extracts the downloaded file, passed in as packagePath, into a newly created random
            // temporary directory; that directory comes back as packageDirectory and is what later
            // steps call packagePath.
            SevenZip sz = new SevenZip();
            packageDirectory = WelmeVio.Traverser.Path.GetRandomTempFilePath("DIF02").LogicalPath;
            System.IO.Directory.CreateDirectory(packageDirectory);
            sz.StartInfo.OutputDirectory = packageDirectory;
            return sz.Extract(this.ExtractFolders, packagePath);
        }
        /// <summary>
        /// skippedNoEULA is true when there is no handler, no file name, no file, or the text is
        /// empty; each of these returns true so the install continues. Otherwise the result is the
        /// handler's answer; with several subscribers the last one's return value wins.
        /// </summary>
        protected virtual bool Step4_ShowEULA(string packagePath, out bool skippedNoEULA)
        {
            skippedNoEULA = false;

            // class does not supply an EULA dispkayer
            if (this.ShowEULA == null || string.IsNullOrEmpty(this.EULAPackageFileName))
            {
                skippedNoEULA = true;
                return true;
            }

            // package doesn't have an EULA file, and the class can't find one elsewhere
            string eulaFilepath = System.IO.Path.Combine(packagePath, this.EULAPackageFileName);
            // After ResolveEULAFile returns true the file is still read from eulaFilepath, so an
            // override must place it at packagePath combined with EULAPackageFileName.
            if (!System.IO.File.Exists(eulaFilepath) && !ResolveEULAFile(packagePath))
            {
                skippedNoEULA = true;
                return true;
            }

            // get the contents of the file
            string eula = null;
            try
            {
                // Read errors are swallowed and leave eula null, which is treated as no EULA.
                using (StreamReader sr = new StreamReader(new FileStream(eulaFilepath, FileMode.Open, FileAccess.Read)))
                {
                    eula = sr.ReadToEnd();
                }
            }
            catch
            {
            }

            // the files doesn't have anything in it
            if (eula == null || eula.Trim().Length == 0)
            {
                skippedNoEULA = true;
                return true;
            }

            return this.ShowEULA(eula);
        }

        /// <summary>
        /// Deletion errors are ignored; the result only reports whether the extraction directory is
        /// gone. With a null packagePath, Directory.Exists returns false, so the result is true.
        /// </summary>
        protected virtual bool Step6_Cleanup(string localPath, string packagePath)
        {
            bool result = true;
            #region Delete downloaded package
            try
            {
                System.IO.File.Delete(localPath);
            }
            catch
            {
            }
            #endregion

            // Runs before the directory is deleted so a subclass can remove any EULA file it made
            // available.
            CleanupEULAFile(packagePath);

            // clean up the extraction directory.
            try
            {
                System.IO.Directory.Delete(packagePath, true);
            }
            catch
            {
            }

            try
            {
                result = !System.IO.Directory.Exists(packagePath);
            }
            catch
            {
                // ignore the result.
            }
            return result;
        }

        protected virtual bool ValidateInstall(string packagePath)
        {
            // By default success after Step5_Install means the product now reports itself
            // installed.
            return this.IsInstalled;
        }

        /// <summary>
        /// Allows subclasses to resolve or make the EULA file available when it cannot be found in the package extraction location.
        /// Be sure to set the packagePath so that we can find it at on disk!
        /// 
        /// This method is responsible for maintaining the responsibility of removing the file in CleanupEULAFile.
        /// </summary>
        protected virtual bool ResolveEULAFile(string packagePath)
        {
            // Returning true means the file now exists at the expected path.
            return false;
        }
        protected virtual void CleanupEULAFile(string packagePath)
        {
        }

        protected void OnDownloadFileAsyncCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download also counts as failed; _downloadFinished is set last because
            // the polling loop exits on it and then reads the other two fields.
            _downloadFailed = (e.Error != null || e.Cancelled);
            _downloadError = e.Error;
            _downloadFinished = true;
        }
        #endregion
    }
}
