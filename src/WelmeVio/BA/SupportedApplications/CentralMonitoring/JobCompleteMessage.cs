/*
 * Builds the central monitoring message sent when a backup job finishes. LoadFromExecution copies
 * report figures and job state into public fields, then calls SetHTMLReport, which writes the
 * report HTML into a zip in a fresh temp folder and records ZipPath. WritePayloadToStream later
 * writes job parameters, the XML from CreateXML, and the zip bytes as URL-encoded base64, then
 * keeps a copy of the XML on disk. Dispose removes the temp zip and folder, so call it only after
 * the payload has been written. The job passed to the constructor is needed by both
 * LoadFromExecution and WritePayloadToStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Web;
using System.Windows.Forms;

using WelmeVio.BA.BackupReporting;
using WelmeVio.Preferences;
using WelmeVio.Core;
using WelmeVio.Encryption;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Traverser;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using WelmeVio.Threading;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    /// <summary>
    /// Represents a job completion. Call <see cref="LoadFromExecution"/> to populate the necessary data when an execution
    /// has completed.
    /// </summary>
    [Serializable]
    public class JobComplete : BaseMessage, IDisposable
    {
        public string ComputerName;
        public string BAVersion;
        public string JobKey;
        public string ExecutionKey;
        public string JobName;
        public string Destination;
        public DestinationType DestinationType;
        public string Label;
        public int StatusCode;
        public DateTime StartDateTime;
        public DateTime EndDateTime;
        /// <summary>
        /// Size and count fields start at -1, which marks a value the report did not supply; for
        /// example, NumberOfFiles stays -1 unless the report counts more than zero files.
        /// </summary>
        public long DataSize = -1;
        public long DataTransferred = -1;
        public long SpaceOnMedium = -1;
        public long CapacityOfMedium = -1;
        public long NumberOfFiles = -1;
        public string EngineType;
        public IList<BackupCondition> BackupConditions;
        public DateTime NextRunDateTime;
        public string ZipPath;
        /// <summary>
        /// Set by SetHTMLReport and read only by Dispose, which deletes these paths.
        /// </summary>
        private string zipPathToDeleteOnDispose = null;
        private string tempFolderToDeleteOnDispose = null;
        /// <summary>
        /// Stays null with the parameterless constructor, and LoadFromExecution and
        /// WritePayloadToStream read _job.Suspended without a check, so those paths need the
        /// BackupJob constructor.
        /// </summary>
        private BackupJob _job;

        /// <summary>
        /// Instatitate a new <see cref="JobComplete"/>.
        /// </summary>
        public JobComplete()
            : base()
        {
            // Marks the message as not discardable, with job-complete specific retry timings and
            // attempt limit taken from CMServices.
            _isDiscardable = false;

            RequestRetryMaxInterval = CMServices.jobCompleteRetryLongInterval;
            
            RetryShortInterval = CMServices.jobCompleteRetryShortInterval;
            RetryMaxAttempts = CMServices.jobCompleteRetryMax;
        }

        public JobComplete(BackupJob job)
            : this()
        {
            _job = job;
        }

        /// <summary>
        /// Populates the relevant data from the execution.
        /// </summary>
        /// <param name="execution"></param>
        public void LoadFromExecution(BackupJobExecution execution)
        {
            ComputerName = execution.BackupReport.ComputerName;
            BAVersion = execution.BackupReport.VersionNumber;
            JobKey = execution.JobKey;
            ExecutionKey = execution.Key;
            JobName = execution.JobName;
            Destination = execution.BackupReport.Destination;
            DestinationType = execution.BackupDestination.DestinationType;
            Label = execution.BackupReport.BackupLabel;
            StatusCode = (int)execution.BackupReport.Status;
            StartDateTime = execution.BackupReport.StartDateTime;
            EndDateTime = execution.BackupReport.EndDateTime;

            // The loop below may set DataSize and CapacityOfMedium from a media usage section. The
            // report values assigned after it then replace both unconditionally.
            DataSize = -1;
            foreach (var section in execution.BackupReport.Sections)
            {
                //BackupsDataSize relates to actively used disk space on the medium
                if (section is MediaUsageSection)
                {
                    var veeamUsage = (MediaUsageSection)section;

                    if (veeamUsage.IsBackupsDataSizeKnown)
                    {
                        DataSize = (long)veeamUsage.BackupsDataSize;
                    }

                    if (veeamUsage.IsCapacityKnown)
                    {
                        CapacityOfMedium = (long)veeamUsage.Capacity;
                    }
                }
            }

            if (execution.BackupReport.Files > 0)
            {
                NumberOfFiles = execution.BackupReport.Files;
            }

            // PrineRex execution data trumps Veeam backup's information (since it is the real true value for size of backup on disk)
            DataSize = execution.BackupReport.DataSize;
            DataTransferred = execution.BackupReport.DataTransferred;
            SpaceOnMedium = execution.BackupReport.ThisBackupSpaceOnMedium;
            CapacityOfMedium = execution.BackupReport.CapacityOfMedium;           
            EngineType = execution.BackupEngine.UI_GetShortDescription();
            BackupConditions = execution.BackupReport.Conditions;
            // A suspended job reports DateTime.MinValue as its next run. Otherwise the next backup
            // time is searched up to BackupJob.NextRunFutureDaysSearch ahead.
            NextRunDateTime = _job.Suspended ? DateTime.MinValue : _job.GetNextBackupTime(BackupJob.NextRunFutureDaysSearch);

            // The CMServices setting decides whether the attached HTML is the summary report or
            // the full safe HTML report.
            bool sendSummaryReport = new CMServices().SendSummaryReportOnly;

            string html = sendSummaryReport ? execution.BackupReport.ToSummaryReportHTML() : execution.BackupReport.ToSafeHTML();

            SetHTMLReport(html);
        }

        /// <summary>
        /// Writes the HTML as UTF-8 to report.html in a new random temp folder, copies it into
        /// report.html.zip beside it, and sets ZipPath. The HTML file is then deleted, ignoring
        /// failure. Each call records a new folder and zip for Dispose.
        /// </summary>
        public void SetHTMLReport(string html)
        {
            var generatedTempFolder = WelmeVio.Traverser.Path.GetRandomTempFilePath("JC01").LogicalPath;
            Directory.CreateDirectory(generatedTempFolder);

            tempFolderToDeleteOnDispose = generatedTempFolder;

            string tempHtmlFilePath = System.IO.Path.Combine(generatedTempFolder, "report.html");
            string tempZipFilePath = tempHtmlFilePath + ".zip";
            this.zipPathToDeleteOnDispose = tempZipFilePath;

            StreamWriter writer = new StreamWriter(tempHtmlFilePath, false, Encoding.UTF8);
            writer.Write(html);
            writer.Close();
            var zipArchiveFile = new DiskFile(tempZipFilePath);
            var zipArchive = new ZipArchive(zipArchiveFile);
            var tempHtmlFile = new DiskFile(tempHtmlFilePath);
            tempHtmlFile.CopyTo(zipArchive, true);
            this.ZipPath = tempZipFilePath;

            try
            {
                File.Delete(tempHtmlFilePath);
            }
            catch { }
        }

        /// <summary>
        /// Returns a JobComplete XML element with one child per field in fixed order, a Conditions
        /// element holding one entry per condition, and NextRunDate last. BackupConditions must
        /// already be set, as LoadFromExecution does, since it is enumerated without a null check.
        /// </summary>
        public string CreateXML(string accountID, string authKey, string organizationName)
        {
            StringBuilder nsb = new StringBuilder();
            StringWriter nsw = new StringWriter(nsb);
            XmlWriter xw = new XmlTextWriter(nsw);
            xw.WriteStartElement("JobComplete");

            WriteField(xw, "MessageVersion", MessageVersion);
            WriteField(xw, "AccountID", accountID);
            WriteField(xw, "InstallGuid", InstallationGUID);
            WriteField(xw, "OrganizationName", organizationName);
            WriteField(xw, "ComputerName", ComputerName);
            WriteField(xw, "BAVersion", BAVersion);
            WriteField(xw, "JobKey", JobKey);
            WriteField(xw, "ExecutionKey", ExecutionKey);
            WriteField(xw, "JobName", JobName);
            WriteField(xw, "Destination", Destination);
            WriteField(xw, "DestinationType", DestinationType.ToString());
            WriteField(xw, "Label", Label);
            WriteField(xw, "StatusCode", StatusCode);
            WriteField(xw, "StartDate", StartDateTime);
            WriteField(xw, "EndDate", EndDateTime);
            WriteField(xw, "DataSize", DataSize);
            WriteField(xw, "DataTransferred", DataTransferred);
            WriteField(xw, "SpaceOnMedium", SpaceOnMedium);
            WriteField(xw, "CapacityOfMedium", CapacityOfMedium);
            WriteField(xw, "NumberOfFiles", NumberOfFiles);
            WriteField(xw, "EngineType", EngineType);

            xw.WriteStartElement("Conditions");
            foreach (BackupCondition c in BackupConditions)
            {
                WriteCondition(xw, (int)c.Code, c.Description, (int)c.Severity);
            }
            xw.WriteEndElement();


            WriteField(xw, "NextRunDate", NextRunDateTime);

            xw.WriteEndElement();
            xw.Flush();

            return nsb.ToString();
        }

        /// <summary>
        /// Parameters are written in this order: job key, name, suspended flag, subscription flag,
        /// XML report data, and an empty HTML parameter. Then the zip follows as URL-encoded
        /// base64, so ZipPath must point to an existing file.
        /// </summary>
        protected override void WritePayloadToStream(string accountID, string authKey, string organizationName)
        {
            WriteParameter(JobKeyParameter, JobKey);
            WriteParameter(JobNameParameter, JobName);
     
            bool jobIsSuspended = _job.Suspended;
            WriteParameter(IsSuspendedParameter, jobIsSuspended.ToString());
            WriteParameter(IsSubscribedParameter, _job.Notifications.IsCentralizedMonitoringEnabled.ToString());

            string xml = CreateXML(accountID, authKey, organizationName);
            WriteParameter(ReportDataParameter, xml);
            WriteParameter(ReportHtmlParameter, "");

            // Reads the whole zip into a buffer of its length in chunks of at most 255 bytes. For
            // a 600-byte file the reads return 255, 255 and 90, then a zero-length request returns
            // 0 and ends the loop.
            using (FileStream fs = new FileStream(ZipPath, FileMode.Open, FileAccess.Read))
            {
                int bufSize = 255;
                byte[] reportZip = new byte[fs.Length];

                int count = 0;
                int result = 0;
                while ((result = fs.Read(reportZip, count, (int)Math.Min(bufSize, fs.Length - count))) > 0)
                {
                    count += result;
                }

                _writer.Write(HttpUtility.UrlEncode(Convert.ToBase64String(reportZip)));
            }
            
            // Runs only after the payload has been written without an exception.
            JobCompleteXMLCache.DumpXML(xml, JobKey);
        }

        #region IDisposable members

        /// <summary>
        /// Deletes the zip, then the whole temp folder recursively, ignoring any failure in either
        /// step. This makes repeat calls harmless.
        /// </summary>
        public void Dispose()
        {
            if (zipPathToDeleteOnDispose != null)
            {
                try
                {
                    File.Delete(zipPathToDeleteOnDispose);
                }
                catch { }
            }

            if (tempFolderToDeleteOnDispose != null)
            {
                try
                {
                    Directory.Delete(tempFolderToDeleteOnDispose, true);
                }
                catch { }
            }
        }

        #endregion

        #region BaseMessage members

        /// <summary>
        /// Passes literal "{0}" and "{1}" as the first two arguments so those placeholders survive
        /// in the returned text, with ExecutionKey as the third argument. The error and warning
        /// texts below work the same way.
        /// </summary>
        public override string MessageSuccess
        {
            get
            {
                return string.Format(CMLogCategory.JobCompleteMessageSuccess, "{0}", "{1}", ExecutionKey);
            }
        }

        public override string MessageError
        {
            get
            {
                return string.Format(CMLogCategory.JobCompleteMessageError, "{0}", "{1}", ExecutionKey);
            }
        }

        public override string MessageWarning
        {
            get
            {
                return string.Format(CMLogCategory.JobCompleteMessageWarning, "{0}", "{1}", ExecutionKey);
            }
        }

        public override bool IsPersistable
        {
            get
            {
                return true;
            }
        }

        #endregion
        
    }

    /// <summary>
    /// Keeps the latest XML payload for each job as jobComplete.&lt;jobKey&gt;.xml in the
    /// preferences temp path. The file is replaced on every send, and all errors are swallowed.
    /// </summary>
    internal class JobCompleteXMLCache
    {
        public static void DumpXML(string xml, string jobKey)
        {
            //writes most recent xml payload to disk in temp folder
            try
            {
                var tempPath = BasicPreferences.GetInstance().TempPath;
                var xmlDumpPath = System.IO.Path.Combine(tempPath, "jobComplete." + jobKey + ".xml");

                if (File.Exists(xmlDumpPath))
                {
                    File.Delete(xmlDumpPath);
                }

                var writer = File.CreateText(xmlDumpPath);
                writer.Write(xml);
                writer.Close();
            }
            catch { } 
        }
    }
}
