/*
 * Two combo-box controls let the user pick a daemon host by name, one for activities and one for
 * jobs. The list of hosts each offers lives in a static KnownServers array, so all instances of a
 * class share it, and StaticSettings loads and saves it. When focus leaves the box, ChangeServer
 * probes the typed host. A dead host is dropped from the list and the box. A live host is added
 * and saved, any old subscription is released, and the proxy is rebuilt over TCP when its invoker
 * is remote before SelectedServerChanged is raised. The activity selector also subscribes to the
 * host's activity list and raises ServerActivitiesChanged on the UI thread for each change.
 */
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;
using WelmeVio.Threading;
using IDesign.Helpers;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeVio.BA.Services.Controls
{
    /// <summary>
    /// currentServer is set when a live host is accepted and cleared only by an Unsubscribe whose
    /// remote call succeeds.
    /// </summary>
    [IgnoreLocalizedSettings]
    public class ActivityServerSelector : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Port passed to every TcpConnectionSpecification in this class, for both the throwaway
        /// probe proxy and the lasting one.
        /// </summary>
        private const int TCP_PORT_TO_USE = 1;

        /// <summary>
        /// Wraps the shared FlexibleBADaemonProxy.Instance at first. While its Invoker is a
        /// RemoteCommandInvoker, it is replaced by a TCP proxy for an accepted host and by an IPC
        /// proxy after an unsubscribe.
        /// </summary>
        private FlexibleBADaemonProxy specificDaemonProxy;
        /// <summary>
        /// Null or empty tells Unsubscribe that there is no activity-list subscription to release.
        /// </summary>
        private string currentServer = null;
        /// <summary>
        /// Started in the constructor and disposed in Dispose, so it lives exactly as long as the
        /// control.
        /// </summary>
        private EventWorkerThread eventWorkerThread;

        /// <summary>
        /// Formatted with three arguments in order: the server name, the exception's Diagnosis and
        /// its InnerException.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(3)]
        private static string InvalidActivityServerErrorMessage = "Cannot select server '{0}' with status '{1}' [{2}]";
        /// <summary>
        /// Offered as the only item when KnownServers is empty.
        /// </summary>
        [StaticSetting]
        private static string Localhost = "localhost";
        [StaticSetting]
        private static string[] KnownServers;
        private System.Windows.Forms.ComboBox serversComboBox;
        private IContainer components;

        public event SelectedServerChangedEventHandler SelectedServerChanged;

        public event WelmeVio.Activities.ActivitiesChangedEventHandler ServerActivitiesChanged;

        /// <summary>
        /// Runs once before first use, and the null guard lets Load read Length and ChangeServer
        /// copy the array without checks.
        /// </summary>
        static ActivityServerSelector()
        {
            StaticSettings.Load(typeof(WelmeVio.BA.Services.Controls.ActivityServerSelector));

            if (ActivityServerSelector.KnownServers == null)
                ActivityServerSelector.KnownServers = new string[0];
        }

        /// <summary>
        /// InitializeComponent must come first because SelectedServer reads the combo box it
        /// creates.
        /// </summary>
        public ActivityServerSelector()
        {
            InitializeComponent();

            this.specificDaemonProxy = new FlexibleBADaemonProxy(FlexibleBADaemonProxy.Instance);
            this.eventWorkerThread = new EventWorkerThread("Activity Server Selector worker thread");
            this.eventWorkerThread.Start();
        }

        /// <summary>
        /// Returns the box text, so a typed name that is not in the list is returned as typed.
        /// </summary>
        public String SelectedServer
        {
            get { return this.serversComboBox.Text; }
        }

        /// <summary>
        /// The worker thread is disposed whether disposing is true or false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.eventWorkerThread.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            serversComboBox = new System.Windows.Forms.ComboBox();
            SuspendLayout();
            // 
            // serversComboBox
            // 
            serversComboBox.FormattingEnabled = true;
            serversComboBox.Location = new System.Drawing.Point(0, 0);
            serversComboBox.Name = "serversComboBox";
            serversComboBox.Size = new System.Drawing.Size(121, 21);
            serversComboBox.TabIndex = 0;
            serversComboBox.Leave += new System.EventHandler(serversComboBox_Leave);
            serversComboBox.SelectedIndexChanged += new System.EventHandler(serversComboBox_SelectedIndexChanged);
            // 
            // ActivityServerSelector
            // 
            Controls.Add(serversComboBox);
            Name = "ActivityServerSelector";
            Size = new System.Drawing.Size(123, 22);
            Load += new System.EventHandler(ActivityServerSelector_Load);
            Resize += new System.EventHandler(ActivityServerSelector_Resize);
            ResumeLayout(false);
        }

        #endregion Component Designer generated code

        /// <summary>
        /// For example, an empty KnownServers gives one "localhost" item, while ["a","b"] gives "a"
        /// and "b" with no localhost.
        /// </summary>
        private void ActivityServerSelector_Load(object sender, EventArgs e)
        {
            if (ActivityServerSelector.KnownServers.Length == 0)
            {
                this.serversComboBox.Items.Add(ActivityServerSelector.Localhost);
            }
            else
            {
                foreach (string server in ActivityServerSelector.KnownServers)
                {
                    this.serversComboBox.Items.Add(server);
                }
            }
        }

        /// <summary>
        /// Keeps the combo box filling the whole control after each resize.
        /// </summary>
        private void ActivityServerSelector_Resize(object sender, EventArgs e)
        {
            this.serversComboBox.Size = this.Size;
        }

        private void serversComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The probe asks a throwaway TCP proxy for SelectedServer when the invoker is remote.
        /// Otherwise it asks the existing proxy, and the typed name plays no part in the probe.
        /// </summary>
        private void ChangeServer()
        {
            try
            {
                // Working copy of the static array; edits reach KnownServers only when the list is
                // assigned back.
                ArrayList knowServersAsList = new ArrayList(ActivityServerSelector.KnownServers);

                // Starts false so that a probe that throws RemotingServerException is treated as a
                // dead host.
                bool serverIsAlive = false;

                try
                {
                    if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                    {
                        // This proxy is dropped after the check, and the lasting proxy is built
                        // only once the host is accepted.
                        serverIsAlive = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new TcpConnectionSpecification(this.SelectedServer, ActivityServerSelector.TCP_PORT_TO_USE)), true).CheckIsAlive();
                    }
                    else
                    {
                        serverIsAlive = this.specificDaemonProxy.CheckIsAlive();
                    }
                }
                catch (RemotingServerException rse)
                {
                    MessageBox.Show(string.Format(InvalidActivityServerErrorMessage, SelectedServer, rse.Diagnosis, rse.InnerException));
                }

                if (!serverIsAlive)
                {
                    // RemoveFromKnown runs first, while SelectedServer still holds the name
                    // it needs.
                    this.RemoveFromKnown(knowServersAsList);
                    this.RemoveCurrent();
                    return;
                }
                else
                {
                    // ArrayList.Contains compares strings by ordinal equality, so "Host" and
                    // "host" are stored as separate entries.
                    if (!knowServersAsList.Contains(this.SelectedServer))
                    {
                        knowServersAsList.Add(this.SelectedServer);
                        ActivityServerSelector.KnownServers = (string[])knowServersAsList.ToArray(typeof(string));

                        StaticSettings.Save(typeof(WelmeVio.BA.Services.Controls.ActivityServerSelector));
                    }

                    // Must run before currentServer is overwritten, since Unsubscribe uses the old
                    // name and proxy to release the old subscription.
                    this.Unsubscribe();
                    this.currentServer = this.SelectedServer;

                    if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                    {
                        this.specificDaemonProxy = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new WelmeVio.Commands.Remoting.TcpConnectionSpecification(this.SelectedServer, ActivityServerSelector.TCP_PORT_TO_USE)), true);
                    }

                    // Listeners hear of the change before the subscription is tried, so they are
                    // told even if it then fails.
                    this.OnSelectedServerChanged(this.currentServer);

                    try
                    {
                        // Later changes arrive on ActivityServer_ActivitiesChanged, possibly on
                        // another thread.
                        this.specificDaemonProxy.ActivitySubscriptions.SubscribeToActivitylist(
                            Command.StaticClientID,
                            new WelmeVio.Activities.ActivitiesChangedEventHandler(this.ActivityServer_ActivitiesChanged));
                    }
                    catch (RemotingServerException rse)
                    {
                        // A failed subscription is handled like a dead probe: the host leaves both
                        // the saved list and the box.
                        MessageBox.Show(string.Format(InvalidActivityServerErrorMessage, SelectedServer, rse.Diagnosis, rse.InnerException));

                        this.RemoveFromKnown(knowServersAsList);
                        this.RemoveCurrent();
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any other exception from the probe, save or subscribe steps is shown as text and
                // ends the change.
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// If the first item is selected, it is removed from the list. Otherwise only the text is
        /// cleared; for example, with index 2 selected the item stays in the list.
        /// </summary>
        private void RemoveCurrent()
        {
            if (this.serversComboBox.SelectedIndex == 0)
            {
                this.serversComboBox.Items.RemoveAt(0);
            }
            else
            {
                this.serversComboBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// The caller passes a copy of KnownServers, and only a change to it is saved. It must run
        /// before RemoveCurrent, while SelectedServer still holds the name to remove.
        /// </summary>
        private void RemoveFromKnown(ArrayList list)
        {
            // A name that is not in the list causes no save.
            if (list.Contains(this.SelectedServer))
            {
                list.Remove(this.SelectedServer);
                ActivityServerSelector.KnownServers = (string[])list.ToArray(typeof(string));

                StaticSettings.Save(typeof(WelmeVio.BA.Services.Controls.ActivityServerSelector));
            }
        }

        #region Event firing methods

        /// <summary>
        /// Raised only from ChangeServer, after a host passes the probe.
        /// </summary>
        protected void OnSelectedServerChanged(string selectedServer)
        {
            if (SelectedServerChanged != null)
                SelectedServerChanged(this, new SelectedServerChangedEventArgs(selectedServer));
        }

        #endregion Event firing methods

        #region Activity subscribtion methods

        /// <summary>
        /// Keeps local listeners attached and only releases the remote subscription.
        /// </summary>
        public void Unsubscribe()
        {
            this.Unsubscribe(false);
        }

        /// <summary>
        /// Passing true also detaches all listeners of both events, so this control raises nothing
        /// further.
        /// </summary>
        public void Unsubscribe(bool unsubscribeLocalToo)
        {
            if (unsubscribeLocalToo)
            {
                this.SelectedServerChanged = null;
                this.ServerActivitiesChanged = null;
            }

            // Nothing is released until ChangeServer has accepted a host.
            if (this.currentServer != null && this.currentServer != string.Empty)
            {
                try
                {
                    this.specificDaemonProxy.ActivitySubscriptions.UnsubscribeFromActivityList(
                        Command.StaticClientID,
                        new WelmeVio.Activities.ActivitiesChangedEventHandler(this.ActivityServer_ActivitiesChanged));
                }
                catch (RemotingServerException rse)
                {
                    // Returning here leaves currentServer and the proxy as they were, so a later
                    // call tries again with the same proxy.
                    MessageBox.Show(string.Format(InvalidActivityServerErrorMessage, SelectedServer, rse.Diagnosis, rse.InnerException));
                    return;
                }

                this.currentServer = null;

                if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                {
                    // Only a remote invoker is swapped for an IPC proxy; a non-remote one is kept.
                    this.specificDaemonProxy = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new IpcConnectionSpecification()), true);
                }
            }
        }

        /// <summary>
        /// If called off the UI thread, Invoke blocks the caller and re-enters this method on the
        /// UI thread. There InvokeRequired is false, so the event is raised once.
        /// </summary>
        public void ActivityServer_ActivitiesChanged(object sender, WelmeVio.Activities.ActivitiesChangedEventArgs e)
        {
            // Invoke if needed
            if (InvokeRequired)
            {
                Invoke(new WelmeVio.Activities.ActivitiesChangedEventHandler(this.ActivityServer_ActivitiesChanged), new object[] { sender, e });
                return;
            }

            OnServerActivitiesChanged(sender, e);
        }

        #endregion Activity subscribtion methods

        #region Event firing methods

        /// <summary>
        /// Raises ServerActivitiesChanged through the UnsafeFireInParallel extension.
        /// </summary>
        protected void OnServerActivitiesChanged(object sender, WelmeVio.Activities.ActivitiesChangedEventArgs args)
        {
            this.ServerActivitiesChanged.UnsafeFireInParallel(sender, args);
        }

        #endregion Event firing methods

        /// <summary>
        /// Fires on every focus loss, even when the text is unchanged, so the host is probed again
        /// each time.
        /// </summary>
        private void serversComboBox_Leave(object sender, EventArgs e)
        {
            this.ChangeServer();
        }
    }

    /// <summary>
    /// Same selection flow as ActivityServerSelector. ChangeServer here makes no remote
    /// subscription, so Unsubscribe only resets local state.
    /// </summary>
    [IgnoreLocalizedSettings]
    public class JobServerSelector : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Port given to each TcpConnectionSpecification built in this class.
        /// </summary>
        private const int TCP_PORT_TO_USE = 1;

        private FlexibleBADaemonProxy specificDaemonProxy;
        private string currentServer = null;
        private EventWorkerThread eventWorkerThread;


        /// <summary>
        /// Formatted with three arguments: the server name, Diagnosis and InnerException.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(3)]
        private static string InvalidJobServerErrorMessage = "Cannot contact server '{0}' with status '{1}' [{2}]";
        [StaticSetting]
        private static string Localhost = "localhost";
        /// <summary>
        /// Separate from ActivityServerSelector.KnownServers; each class loads and saves its own
        /// list.
        /// </summary>
        [StaticSetting]
        private static string[] KnownServers;

        private System.Windows.Forms.ComboBox serversComboBox;
        private IContainer components;

        public event SelectedServerChangedEventHandler SelectedServerChanged;

        public event WelmeVio.BA.BackupJobs.JobsChangedEventHandler ServerJobsChanged;

        /// <summary>
        /// Load runs once, and the null guard makes an empty array the default.
        /// </summary>
        static JobServerSelector()
        {
            StaticSettings.Load(typeof(WelmeVio.BA.Services.Controls.JobServerSelector));

            if (WelmeVio.BA.Services.Controls.JobServerSelector.KnownServers == null)
                WelmeVio.BA.Services.Controls.JobServerSelector.KnownServers = new string[0];
        }

        public JobServerSelector()
        {
            InitializeComponent();

            this.specificDaemonProxy = new FlexibleBADaemonProxy(FlexibleBADaemonProxy.Instance);
            this.eventWorkerThread = new EventWorkerThread("Job Server Selector worker thread");
            this.eventWorkerThread.Start();
        }

        public String SelectedServer
        {
            get { return this.serversComboBox.Text; }
        }

        protected override void Dispose(bool disposing)
        {
            this.eventWorkerThread.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            serversComboBox = new System.Windows.Forms.ComboBox();
            SuspendLayout();
            // 
            // serversComboBox
            // 
            serversComboBox.FormattingEnabled = true;
            serversComboBox.Location = new System.Drawing.Point(0, 0);
            serversComboBox.Name = "serversComboBox";
            serversComboBox.Size = new System.Drawing.Size(121, 21);
            serversComboBox.TabIndex = 0;
            serversComboBox.Leave += new System.EventHandler(serversComboBox_Leave);
            serversComboBox.SelectedIndexChanged += new System.EventHandler(serversComboBox_SelectedIndexChanged);
            // 
            // JobServerSelector
            // 
            Controls.Add(serversComboBox);
            Name = "JobServerSelector";
            Size = new System.Drawing.Size(123, 22);
            Load += new System.EventHandler(JobServerSelector_Load);
            Resize += new System.EventHandler(JobServerSelector_Resize);
            ResumeLayout(false);
        }

        #endregion Component Designer generated code

        /// <summary>
        /// An empty list yields the single Localhost item; otherwise each saved host is listed in
        /// order.
        /// </summary>
        private void JobServerSelector_Load(object sender, EventArgs e)
        {
            if (WelmeVio.BA.Services.Controls.JobServerSelector.KnownServers.Length == 0)
            {
                this.serversComboBox.Items.Add(WelmeVio.BA.Services.Controls.JobServerSelector.Localhost);
            }
            else
            {
                foreach (string server in WelmeVio.BA.Services.Controls.JobServerSelector.KnownServers)
                {
                    this.serversComboBox.Items.Add(server);
                }
            }
        }

        private void JobServerSelector_Resize(object sender, EventArgs e)
        {
            this.serversComboBox.Size = this.Size;
        }

        private void serversComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Same probe, save and proxy-rebuild steps as the activity selector, ending with
        /// SelectedServerChanged and no subscription.
        /// </summary>
        private void ChangeServer()
        {
            try
            {
                ArrayList knowServersAsList = new ArrayList(JobServerSelector.KnownServers);

                bool serverIsAlive = false;

                try
                {
                    if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                    {
                        serverIsAlive = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new TcpConnectionSpecification(this.SelectedServer, JobServerSelector.TCP_PORT_TO_USE)), true).CheckIsAlive();
                    }
                    else
                    {
                        serverIsAlive = this.specificDaemonProxy.CheckIsAlive();
                    }
                }
                catch (RemotingServerException rse)
                {
                    MessageBox.Show(string.Format(InvalidJobServerErrorMessage, SelectedServer, rse.Diagnosis, rse.InnerException));
                }

                // A dead host, including one whose probe threw, leaves the saved list first while
                // SelectedServer still holds its name, and then leaves the box.
                if (!serverIsAlive)
                {
                    this.RemoveFromKnown(knowServersAsList);
                    this.RemoveCurrent();
                    return;
                }
                else
                {
                    if (!knowServersAsList.Contains(this.SelectedServer))
                    {
                        knowServersAsList.Add(this.SelectedServer);
                        JobServerSelector.KnownServers = (string[])knowServersAsList.ToArray(typeof(string));

                        StaticSettings.Save(typeof(WelmeVio.BA.Services.Controls.JobServerSelector));
                    }

                    // Clears currentServer and may swap the proxy to IPC before the new name is
                    // recorded.
                    this.Unsubscribe();
                    this.currentServer = this.SelectedServer;

                    if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                    {
                        this.specificDaemonProxy = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new WelmeVio.Commands.Remoting.TcpConnectionSpecification(this.SelectedServer, JobServerSelector.TCP_PORT_TO_USE)), true);
                    }

                    // Raised only after the host is accepted and the proxy is set for it.
                    this.OnSelectedServerChanged(this.currentServer);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// Removes the item only when index 0 is selected; any other selection just clears the
        /// text.
        /// </summary>
        private void RemoveCurrent()
        {
            if (this.serversComboBox.SelectedIndex == 0)
            {
                this.serversComboBox.Items.RemoveAt(0);
            }
            else
            {
                this.serversComboBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Saves only if the name was present, writing the reduced copy back to the static array.
        /// </summary>
        private void RemoveFromKnown(ArrayList list)
        {
            if (list.Contains(this.SelectedServer))
            {
                list.Remove(this.SelectedServer);
                JobServerSelector.KnownServers = (string[])list.ToArray(typeof(string));

                StaticSettings.Save(typeof(WelmeVio.BA.Services.Controls.JobServerSelector));
            }
        }

        #region Event firing methods

        protected void OnSelectedServerChanged(string selectedServer)
        {
            if (SelectedServerChanged != null)
                SelectedServerChanged(this, new SelectedServerChangedEventArgs(selectedServer));
        }

        #endregion Event firing methods

        #region Job subscribtion methods

        public void Unsubscribe()
        {
            this.Unsubscribe(false);
        }

        /// <summary>
        /// Passing true also detaches all listeners of both events.
        /// </summary>
        public void Unsubscribe(bool unsubscribeLocalToo)
        {
            if (unsubscribeLocalToo)
            {
                this.SelectedServerChanged = null;
                this.ServerJobsChanged = null;
            }

            // No remote call is made here; only currentServer is cleared and a remote proxy is
            // reset to IPC.
            if (this.currentServer != null && this.currentServer != string.Empty)
            {
                this.currentServer = null;
                if (this.specificDaemonProxy.Invoker is RemoteCommandInvoker)
                {
                    this.specificDaemonProxy = new FlexibleBADaemonProxy(new BADaemonCommandInvoker(new IpcConnectionSpecification()), true);
                }
            }
        }

        /// <summary>
        /// Off the UI thread, Invoke re-enters this method on the UI thread before the event is
        /// raised.
        /// </summary>
        public void JobServer_JobsChanged(object sender, WelmeVio.BA.BackupJobs.JobsChangedEventArgs e)
        {
            // Invoke if needed
            if (InvokeRequired)
            {
                Invoke(new WelmeVio.BA.BackupJobs.JobsChangedEventHandler(this.JobServer_JobsChanged), new object[] { sender, e });
                return;
            }

            // Re-raises the change as ServerJobsChanged.
            OnServerActivitiesChanged(sender, e);
        }

        #endregion Job subscribtion methods

        #region Event firing methods

        /// <summary>
        /// Raises ServerJobsChanged through the UnsafeFireInParallel extension.
        /// </summary>
        protected void OnServerActivitiesChanged(object sender, WelmeVio.BA.BackupJobs.JobsChangedEventArgs args)
        {
            this.ServerJobsChanged.UnsafeFireInParallel(sender, args);
        }

        #endregion Event firing methods

        /// <summary>
        /// Each focus loss re-runs the probe and the steps after it.
        /// </summary>
        private void serversComboBox_Leave(object sender, EventArgs e)
        {
            this.ChangeServer();
        }
    }
}
