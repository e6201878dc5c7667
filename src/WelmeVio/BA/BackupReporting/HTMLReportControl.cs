/*
 * A Windows Forms control that shows one backup report in an embedded WebBrowser. Setting Report
 * stops any load, runs Cleanup on the previous report, then asks an HtmlReportCache built around
 * that single report for an HTML file. When the cache has none, the control renders the HTML into
 * a uniquely named temp file and marks it as temporary. Once the page finishes loading, the
 * DocumentCompleted handler tags the html element and hooks links that carry
 * data-original-log-element. Cleanup deletes the temp file and, when KeepReportInCache is false,
 * removes the report from the cache; it runs on each report change and on disposal.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupReporting.ReportCache;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Text;
using System.Web;

namespace WelmeVio.BA.BackupReporting
{
    public class HTMLReportControl : UserControl, IDisposable
    {
        #region Class Attributes

        /// <summary>
        /// Defaults to true, so reports stay in the cache unless a caller clears this before the
        /// next report change or disposal.
        /// </summary>
        private bool keepReportInCache = true;

        private string reportKey = "";

        private WebBrowser reportBrowser;

        /// <summary>
        /// Passed to each new HtmlReportCache, so it must be set before Report to affect that
        /// report.
        /// </summary>
        private bool multiComputer;

        private IContainer components;

        #endregion Class Attributes

        public bool MultiComputer
        {
            get { return this.multiComputer; }
            set{ multiComputer = value; }
        }

        public BackupReport Report
        {
            set
            {
                reportBrowser.Stop();

                // Cleanup runs before reportKey is replaced, so any cache removal uses the old
                // report's key and the old report's cache.
                this.Cleanup();
                // value is read without a null check, so Report must be given a report.
                reportKey = value.Key;
                filename = GetReportFilename(value, out isTempFile);

                reportBrowser.Navigate(filename);
            }
        }

        public bool KeepReportInCache
        {
            set
            {
                keepReportInCache = value;
            }
        }

        private String GetReportFilename(BackupReport report, out bool isTempFile)
        {
            isTempFile = false;
            // A new cache replaces reportsCache for every report, which is why Cleanup must run
            // first to reach the previous report's cache.
            reportsCache = new HtmlReportCache(new SingleReportProvider(report), MultiComputer);
            var result = reportsCache.GetHtmlFile(report.Key, HtmlReportType.Unsafe);
            // A null result means the cache has no file for this key. The HTML is then rendered
            // into a new temp path, and isTempFile marks that path for deletion in Cleanup.
            if (result == null)
            {
                isTempFile = true;
                result = GetHtmlFileName();
                var panel = reportsCache.GetHtmlReport(report.Key, HtmlReportType.Unsafe);
                WriteHTMLToFile(panel, result);
            }
            return result;
        }

        private HtmlReportCache reportsCache;

        private static void WriteHTMLToFile(string htmlReport, string filename)
        {
            StreamWriter htmlWriter = null;

            try
            {
                htmlWriter = new StreamWriter(filename);
                htmlWriter.Write(htmlReport);
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so the Report setter stops before
                // navigating; the finally block closes a partly written file either way.
                EventLog.LogUnhandledException("HTMLReport", "hi", ex);
                throw;
            }
            finally
            {
                if (htmlWriter != null)
                    htmlWriter.Close();
            }
        }

        private static string GetHtmlFileName()
        {
            string dirForAllUsers = BasicPreferences.GetInstance().TempPath;

            // The "N" format gives 32 hex digits without dashes, so each file is a 32-character
            // name plus .html in the shared temp folder, distinct for every control and report.
            return Path.Combine(dirForAllUsers, Guid.NewGuid().ToString("N") + ".html");
        }

        /// <summary>
        /// Construct the control.
        /// </summary>
        public HTMLReportControl()
        {

            // Setup the form contents
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Cleanup runs whether or not disposing is true; only the designer components depend
            // on disposing.
            Cleanup();
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.reportBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // reportBrowser
            // 
            this.reportBrowser.Dock = DockStyle.Fill;
            this.reportBrowser.Location = new Point(0, 0);
            this.reportBrowser.MinimumSize = new Size(20, 20);
            this.reportBrowser.Name = "reportBrowser";
            this.reportBrowser.Size = new Size(324, 280);
            this.reportBrowser.TabIndex = 0;
            this.reportBrowser.Navigating
                += LinkRedirector.browser_Navigating;
            this.reportBrowser
                .DocumentCompleted += webBrowser_DocumentCompleted;
            this.Controls.Add(this.reportBrowser);
            this.Name = "HTMLReportControl";
            this.Size = new Size(324, 280);
            this.ResumeLayout(false);
        }

        #endregion Designer generated code

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // DocumentCompleted can fire once per frame, and returning until the browser is
            // Complete limits the tagging to the finished document.
            if (this.reportBrowser.ReadyState != WebBrowserReadyState.Complete)
            {
                return;
            }

            var htmlElementCollection = this.reportBrowser.Document.GetElementsByTagName("html");
            if (htmlElementCollection.Count > 0)
            {
                // this attribute is used by back buttons in log view to come back to here
                htmlElementCollection[0].SetAttribute("data-prinerex-report-window", "true");
            }

            for (int i = 0; i < this.reportBrowser.Document.Links.Count; ++i)
            {
                var elem = this.reportBrowser.Document.Links[i];
                var shouldAddRedirect= elem.GetAttribute("data-original-log-element");
                if (!string.IsNullOrEmpty(shouldAddRedirect))
                {
                    // The report's file name, without folder or extension, is HTML-encoded and
                    // stored on each flagged link before LinkClick is attached, for that handler
                    // to read.
                    var mainReportFilename = Path.GetFileNameWithoutExtension(this.filename);
                    mainReportFilename = HttpUtility.HtmlEncode(mainReportFilename);
                    elem.SetAttribute("data-main-report-filename", mainReportFilename);
                    elem.Click += LinkRedirector.LinkClick;
                }
            }
        }

        private bool isTempFile;
        private string filename;

        private void Cleanup()
        {
            // Nothing happens before the first report is set. A cached file, where isTempFile is
            // false, is never deleted, and filename then stays set.
            if (filename != null)
            {
                if (isTempFile)
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception ex)
                    {
                        WelmeVio.Logging.EventLog.UnsavedLog(ex.ToString());
                    }
                    finally
                    {
                        // filename is cleared even when the delete fails. A second Cleanup on the
                        // same report therefore skips the delete, but it can still reach the cache
                        // removal below.
                        filename = null;
                    }
                }

                if (!keepReportInCache && !string.IsNullOrEmpty(reportKey) && reportsCache != null)
                {
                    reportsCache.RemoveReports(reportKey);
                }
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Dispose of unmanaged resources etc.
        /// </summary>
        public new void Dispose()
        {
            // Hides Component.Dispose. base.Dispose() in turn calls the Dispose(bool) override, so
            // Cleanup runs twice during this path.
            try
            {
                Cleanup();
                if (reportBrowser != null)
                {
                    reportBrowser.Dispose();
                }
            }
            finally
            {
                base.Dispose();
            }
        }

        #endregion IDisposable implementation
    }
}
