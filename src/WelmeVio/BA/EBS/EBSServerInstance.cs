/*
 * Describes one EBS server that this machine can manage. Its guid, description, addresses and
 * enabled flag are persisted settings. The proxy used to reach it is not persisted and is rebuilt
 * by Init, both after construction and after deserialization. FetchJobs reads the job list and
 * current statuses through that proxy and merges them by job key, adding each job's last completed
 * report when one exists. RunNow and FetchActivityGuidByKey forward to the proxy's job and
 * activity services. ManagementInstance stands for the local management server: an empty guid at
 * the loopback address.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Settings;
using System.Net;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Commands.Remoting;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.EBS
{
    [Serializable]
    [ClassSetting(ClassSectionType.Instance)]
    public class EBSServerInstance : SettingsBase
    {
        /// <summary>
        /// Localized text, filled in by LocalizedSettings.Load in the static constructor and used
        /// as ManagementInstance's description.
        /// </summary>
        [LocalizedSetting]
        private static string managementServerDescription = "EBS Management Server";

        [NonSetting]
        private FlexibleBADaemonProxy proxy;

        [NonSetting]
        private static EBSServerInstance managementInstance;

        [Setting]
        private Guid serverGuid;

        [Setting]
        private IPAddress preferredTCPServer;

        [Setting]
        private IPAddress[] allTCPAddresses;

        [Setting]
        private string serverDescription;

        [Setting]
        private bool isEnabled;

        /// <summary>
        /// The loopback address makes Init pick the IPC invoker rather than TCP for this instance.
        /// </summary>
        public static EBSServerInstance ManagementInstance
        {
            get
            {
                if (managementInstance == null)
                {
                    managementInstance = new EBSServerInstance(Guid.Empty, managementServerDescription, IPAddress.Loopback);
                }
                return managementInstance;
            }
        }

        public Guid ServerGuid
        {
            get { return serverGuid; }
        }

        public IPAddress PreferredTCPServer
        {
            get { return preferredTCPServer; }
        }

        public IPAddress[] AllTCPAddresses
        {
            get { return allTCPAddresses; }
        }

        public string ServerDescription
        {
            get { return serverDescription; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public FlexibleBADaemonProxy Proxy
        {
            get { return proxy; }
        }

        static EBSServerInstance()
        {
            LocalizedSettings.Load(typeof(EBSServerInstance));
        }

        /// <summary>
        /// serverAddresses needs at least one entry: the first becomes the preferred address that
        /// Init connects to, and an empty array throws here. New instances start enabled.
        /// </summary>
        public EBSServerInstance(Guid serverGuid, string serverDescription, params IPAddress[] serverAddresses)
        {
            this.serverGuid = serverGuid;
            preferredTCPServer = serverAddresses[0];
            allTCPAddresses = serverAddresses;
            this.serverDescription = serverDescription;
            isEnabled = true;
            Init();
        }
        
        /// <summary>
        /// The proxy is left unset here; OnDeserialization calls Init to rebuild it from the
        /// restored preferred address.
        /// </summary>
        public EBSServerInstance(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override void OnDeserialization(object sender)
        {
 	        base.OnDeserialization(sender);
            Init();
        }
        /// <summary>
        /// Rebuilds the non-persisted proxy. It is needed both after construction and after
        /// deserialization. The management server (loopback) is reached over IPC, and a
        /// registered server at its preferred address over the add-in's TCP channel.
        /// </summary>
        private void Init()
        {
            if (IPAddress.IsLoopback(preferredTCPServer))
                proxy = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
            else
                proxy = new FlexibleBADaemonProxy(EBSRemoteTcpRemotingConfiguration.Instance.GetPreferredCommandInvoker(preferredTCPServer.ToString()), true);
        }
        /// <summary>
        /// Always returns at least one entry. If either remote call fails, the list holds only an
        /// EBSBackupJobError. If the server has no jobs, it holds only a summary with count 0.
        /// Otherwise it holds one entry per job with a key, merged with its status and last report.
        /// </summary>
        public List<EBSBackupJob> FetchJobs()
        {
            List<EBSBackupJob> jobs = new List<EBSBackupJob>();

            //fetch all job statuses:
            BackupJobCurrentExecutionStatus[] statuses = new BackupJobCurrentExecutionStatus[0];
            BackupJob[] bjArr = new BackupJob[0];
            try
            {
                statuses = proxy.Jobs.FetchCurrentJobStatuses();
                bjArr = proxy.Jobs.ListJobs();
            }
            catch (Exception exc)
            {
                jobs.Add(new EBSBackupJobError(this, exc));
                return jobs;
            }
            // No early return is needed here, because the merge loop below does nothing for an
            // empty array.
            if (bjArr.Length == 0)
            {
                jobs.Add(new EBSBackupJobSummary(this, bjArr.Length));
            }
            // Dictionary.Add throws on a repeated JobKey; that exception is outside the try and
            // reaches the caller.
            Dictionary<string, BackupJobCurrentExecutionStatus> mapping = new Dictionary<string, BackupJobCurrentExecutionStatus>();
            foreach (BackupJobCurrentExecutionStatus status in statuses)
            {
                mapping.Add(status.JobKey, status);
            }

            //merge:
            foreach (BackupJob bj in bjArr)
            {
                // Null jobs and jobs without a key are dropped without any entry.
                if (bj != null && bj.Key != null)
                {
                    //found status:
                    BackupJobCurrentExecutionStatus status = null;
                    BackupReport data = null;
                    // A job with no matching status gets a null status and null report. For
                    // example, 3 jobs with 2 statuses give 3 entries, one of them with no status.
                    if (mapping.ContainsKey(bj.Key))
                    {
                        status = mapping[bj.Key];
                        if (!string.IsNullOrEmpty(status.LastCompletedExecutionKey))
                        {
                            // A failed report fetch leaves data null, so the job is still listed,
                            // just without its last report.
                            try
                            {
                                data = proxy.History.FetchReport(status.LastCompletedExecutionKey);
                            }
                            catch 
                            {
                                //ignore any errors:                                
                            }
                        }
                    }
                    jobs.Add(new EBSBackupJob(this, bj, status, data));
                }
            }
            return jobs;
        }
        /// <summary>
        /// Fetches the job by key and asks its destination's backup scheme for a run-now
        /// configuration before any run is requested.
        /// </summary>
        public BackupJobOverallStatus RunNow(string key, out string expectedExecutionKey)
        {
            expectedExecutionKey = null;

            RunNowConfiguration config;
            // A false result from ConfigureRunNow counts as cancelled: this returns NotRunning, and
            // expectedExecutionKey stays null.
            if (!proxy.Jobs.FetchJob(key).Destination.BackupScheme.ConfigureRunNow(true, out config, true))
            {
                //cancelled
                return BackupJobOverallStatus.NotRunning;
            }
            // The status and expectedExecutionKey returned here both come from the remote job
            // service.
            return proxy.Jobs.UpdateJobForRunNowForConfiguration(key, config, out expectedExecutionKey);
        }

        public Guid FetchActivityGuidByKey(string monitorExecutionKey)
        {
            return proxy.Activities.FetchActivityByKey(monitorExecutionKey).Guid;
        }
    }
}
