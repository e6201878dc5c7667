using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Collections.ObjectModel;

namespace WelmeVio.SupportedApplications.Exchange
{
    /// <summary>
    /// Every member runs through one shared runspace held by the nested wrapper, so the snap-in is
    /// loaded once per process and all calls share that state.
    /// </summary>
    public class ExchangePowershell
    {
        /// <summary>
        /// Indicates whether or not Exchange Powershell can be loaded.
        /// </summary>
        public virtual bool IsExchangePowershellAvailable
        {
            get {
                // Any failure, including the snap-in not loading or the runspace not opening, is
                // reported as unavailable rather than thrown.
                try {
                    ICollection<PSObject> test = ExchangeManagementShellWrapper.Instance.RunspaceInvoke("get-command get-mailbox");
                    // An empty result from get-command means the Get-Mailbox cmdlet is not
                    // registered, which also counts as unavailable.
                    return (test.Count > 0);
                }
                catch {
                    return false;
                }
            }
        }

        /// <summary>
        /// Assigns the special Receive-As privileges for the mailbox to the given user.
        /// </summary>
        /// <param name="mailbox">Name of the mailbox to work with</param>
        /// <param name="directoryServer">Optional directory server name</param>
        /// <param name="userToAssignPrivilegesTo">SamAccountName of the user to assign privileges to.</param>
        public virtual void AddMailboxExportPrivileges(string mailbox, string directoryServer, string userToAssignPrivilegesTo)
        {
            // The two commands form one pipeline, so Add-ADPermission receives each mailbox object
            // that Get-Mailbox emits, and a mailbox identity that matches nothing grants nothing.
            Collection<Command> cmds = new Collection<Command>();

            Command getMB = new Command("Get-Mailbox");
            getMB.Parameters.Add("Identity", mailbox);
            // A null or empty directory server leaves the choice of domain controller to the
            // cmdlet.
            if (!String.IsNullOrEmpty(directoryServer)) {
                getMB.Parameters.Add("DomainController", directoryServer);
            }
            cmds.Add(getMB);

            Command cmd = new Command("Add-ADPermission");
            cmd.Parameters.Add("User", userToAssignPrivilegesTo);
            cmd.Parameters.Add("ExtendedRights","Receive-As");
            cmds.Add(cmd);

            ExchangeManagementShellWrapper.Instance.PipelineInvoke(cmds);
        }

        /// <summary>
        /// Retrieves the set of privileges for the specified mailbox.
        /// </summary>
        /// <param name="mailbox">Name of the mailbox to work with</param>
        /// <param name="directoryServer">Optional directory server name</param>
        /// <param name="userToCheckPrivilegesFor">SamAccountName of the user to check privileges for.</param>
        public virtual ICollection<PSObject> GetMailboxExportPrivileges(string mailbox, string directoryServer, string userToCheckPrivilegesFor)
        {
            // Only entries for the given user are returned. An empty collection means that user
            // holds no explicit rights on the mailbox.
            Collection<Command> cmds = new Collection<Command>();

            Command getMB = new Command("Get-Mailbox");
            getMB.Parameters.Add("Identity", mailbox);
            if (!String.IsNullOrEmpty(directoryServer)) {
                getMB.Parameters.Add("DomainController", directoryServer);
            }
            cmds.Add(getMB);

            Command cmd = new Command("Get-ADPermission");
            cmd.Parameters.Add("User", userToCheckPrivilegesFor);
            cmds.Add(cmd);

            ICollection<PSObject> eisOut = ExchangeManagementShellWrapper.Instance.PipelineInvoke(cmds);
            return eisOut;
        }

        /// <summary>
        /// Removes all privileges of the specified mailbox from the given user.
        /// Currently hardcoded to remove the "Receive-As" permission.
        /// </summary>
        /// <param name="mailbox">Name of the mailbox to work with</param>
        /// <param name="directoryServer">Optional directory server name</param>
        /// <param name="userToAssignPrivilegesTo">SamAccountName of the user to assign privileges to.</param>
        public virtual void RemoveMailboxExportPrivileges(string mailbox, string directoryServer, string userToAssignPrivilegesTo)
        {
            // This pipeline is the same shape as the grant in AddMailboxExportPrivileges, so the
            // grant and the removal act on the same Receive-As right.
            Collection<Command> cmds = new Collection<Command>();

            Command getMB = new Command("Get-Mailbox");
            getMB.Parameters.Add("Identity", mailbox);
            if (!String.IsNullOrEmpty(directoryServer)) {
                getMB.Parameters.Add("DomainController", directoryServer);
            }
            cmds.Add(getMB);

            Command cmd = new Command("Remove-ADPermission");
            cmd.Parameters.Add("User", userToAssignPrivilegesTo);
            cmd.Parameters.Add("ExtendedRights","Receive-As");
            // Confirm is turned off because the runspace has no host to answer a confirmation
            // prompt.
            cmd.Parameters.Add("Confirm", false);
            cmds.Add(cmd);

            ExchangeManagementShellWrapper.Instance.PipelineInvoke(cmds);
        }

        /// <summary>
        /// Retrieves the set of privileges for all mailboxes.
        /// </summary>
        /// <param name="server">Name of the Exchange computer account</param>
        /// <param name="directoryServer">Optional directory server name</param>
        /// <param name="userToCheckPrivilegesFor">SamAccountName of the user to check privileges for.</param>
        public virtual ICollection<PSObject> GetMailboxDatabaseExportPrivileges(string server, string directoryServer, string userToCheckPrivilegesFor)
        {
            // Every mailbox database on the named server is piped in, so the result can hold
            // entries for several databases.
            Collection<Command> cmds = new Collection<Command>();

            Command getMB = new Command("Get-MailboxDatabase");
            getMB.Parameters.Add("Server", server);
            if (!String.IsNullOrEmpty(directoryServer)) {
                getMB.Parameters.Add("DomainController", directoryServer);
            }
            cmds.Add(getMB);

            Command cmd = new Command("Get-ADPermission");
            cmd.Parameters.Add("User", userToCheckPrivilegesFor);
            cmds.Add(cmd);

            return ExchangeManagementShellWrapper.Instance.PipelineInvoke(cmds);
        }

        /// <summary>
        /// Assigns the special Receive-As privileges for the mailbox databases to the given user.
        /// </summary>
        /// <param name="server">Name of the Exchange computer account</param>
        /// <param name="directoryServer">Optional directory server name</param>
        /// <param name="userToAssignPrivilegesTo">SamAccountName of the user to assign privileges to.</param>
        public virtual void SetMailboxDatabaseExportPrivileges(string server, string directoryServer, string userToAssignPrivilegesTo)
        {
            // Receive-As is granted on each database the server returns, which covers every
            // mailbox in those databases.
            Collection<Command> cmds = new Collection<Command>();

            Command getMB = new Command("Get-MailboxDatabase");
            getMB.Parameters.Add("Server", server);
            if (!String.IsNullOrEmpty(directoryServer)) {
                getMB.Parameters.Add("DomainController", directoryServer);
            }
            cmds.Add(getMB);

            Command cmd = new Command("Add-ADPermission");
            cmd.Parameters.Add("User", userToAssignPrivilegesTo);
            cmd.Parameters.Add("ExtendedRights", "Receive-As");
            cmds.Add(cmd);

            ExchangeManagementShellWrapper.Instance.PipelineInvoke(cmds);
        }

        #region ExchangeManagementShell
        /// <summary>
        /// Singleton wrapper for the Runspace.
        /// http://go.microsoft.com/fwlink/?LinkId=135153
        /// </summary>
        class ExchangeManagementShellWrapper
        {
            private RunspaceConfiguration rc;
            private Runspace r;
            private RunspaceInvoke ri;

            #region Singleton
            /// <summary>
            /// The lazy creation has no lock, so two threads calling Instance for the first time at
            /// once can each build a wrapper.
            /// </summary>
            static ExchangeManagementShellWrapper instance;
            public static ExchangeManagementShellWrapper Instance
            {
                get
                {
                    if (instance == null)
                    {
                        instance = new ExchangeManagementShellWrapper();
                    }
                    return instance;
                }
            }
            #endregion

            /// <summary>
            /// The constructor is protected so that callers go through Instance, and it does no
            /// work; the runspace is opened on first use.
            /// </summary>
            protected ExchangeManagementShellWrapper()
            {
            }

            /// <summary>
            /// The resolve handler is added on every call, and the runspace stays null if any step
            /// after that throws, so a later call will try again and add the handler again.
            /// </summary>
            private void InitializeRunspace()
            {
                ///<remarks>Cannot implicitly load Microsoft.Exchange.Data.dll because it can pick up Version=8.1.xxx (which we don't want)</remarks>
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);

                // create runspace configuration object
                rc = RunspaceConfiguration.Create();

                //Add the Exchange snap-in to the RunspaceConfiguration object
                PSSnapInException pSSnapInException;
                // This snap-in name must be registered on the machine; otherwise the exception
                // below is raised.
                PSSnapInInfo info = rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out pSSnapInException);

                //Check for any errors that may have occurred and display the errors.
                if (pSSnapInException != null)
                {
                    throw new ApplicationException("Exchange Powershell is not available: " + pSSnapInException.Message);
                }

                // create runspace & open it
                r = RunspaceFactory.CreateRunspace(rc);
                // Open loads the snap-in. It can throw, and r is assigned before this call, so a
                // failed open leaves r set but not opened.
                r.Open();
            }
            private void InitializeRunspaceInvoke()
            {
                // RunspaceInvoke shares the runspace used by the pipeline methods rather than
                // opening a second one.
                if (r == null) {
                    InitializeRunspace();
                }

                ri = new RunspaceInvoke(r);
            }
            /// <summary>
            /// Invokes the EMS command on the runspace object.
            /// </summary>
            /// <remarks>
            /// It is recommended to use PipelineInvoke() instead, if:
            /// 1) You know the return object(s) (i.e. not a "formatted" object like Format-Table, List, etc)
            /// 2) You aren't modifying the return object(s) (i.e. the pipeline will overwrite your changes to the return object).
            /// PipelineInvoke is a lot more stable than "Invoke" which seems to return bad return objects from time to time.
            /// </remarks>
            public ICollection<PSObject> RunspaceInvoke(string EMSCommand)
            {
                if (ri == null)
                {
                    InitializeRunspaceInvoke();
                }

                return ri.Invoke(EMSCommand);
            }
            public ICollection<PSObject> RunspaceInvoke(string EMSCommand, System.Collections.IEnumerable input)
            {
                if (ri == null)
                {
                    InitializeRunspaceInvoke();
                }

                return ri.Invoke(EMSCommand, input);
            }
            public ICollection<PSObject> RunspaceInvoke(string EMSCommand, out System.Collections.IList errors)
            {
                // A null input runs the command with no pipeline input.
                return RunspaceInvoke(EMSCommand, null, out errors);
            }
            public ICollection<PSObject> RunspaceInvoke(string EMSCommand, System.Collections.IEnumerable input, out System.Collections.IList errors)
            {
                if (ri == null)
                {
                    InitializeRunspaceInvoke();
                }

                return ri.Invoke(EMSCommand, input, out errors);
            }


            #region "piped" ExchangeShellManagement
            /// <summary>
            /// Invokes the EMS command on the runspace object.
            /// It is recommended to use PipelineInvoke() if:
            /// 1) You know the return object(s) (i.e. not a "formatted" object like Format-Table, List, etc)
            /// 2) You aren't modifying the return object(s) (i.e. the pipeline will overwrite your changes to the return object).
            /// </summary>
            public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands, out PipelineReader<object> Errors)
            {
                //http://go.microsoft.com/fwlink/?LinkId=135145
                if (r == null)
                {
                    InitializeRunspace();
                }

                // Each call builds a new pipeline, because a Pipeline object can be invoked only
                // once.
                Pipeline p = r.CreatePipeline();
                foreach (Command c in EMSCommands)
                {
                    p.Commands.Add(c);
                }
                // Errors that do not stop the pipeline are not thrown; they are read through
                // p.Error after Invoke returns.
                ICollection<PSObject> results = p.Invoke();
                Errors = p.Error;
                p = null;

                return results;
            }
            /// <summary>
            /// Errors that do not stop the pipeline are dropped here; only terminating errors reach
            /// the caller, as exceptions.
            /// </summary>
            public ICollection<PSObject> PipelineInvoke(Collection<Command> EMSCommands)
            {
                //http://go.microsoft.com/fwlink/?LinkId=135145
                if (r == null)
                {
                    InitializeRunspace();
                }

                Pipeline p = r.CreatePipeline();

                foreach (Command c in EMSCommands)
                {
                    p.Commands.Add(c);
                }

                return p.Invoke();
            }

            public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out PipelineReader<object> Errors)
            {
                //http://go.microsoft.com/fwlink/?LinkId=135145
                if (r == null)
                {
                    InitializeRunspace();
                }

                Pipeline p = r.CreatePipeline();
                p.Commands.Add(EMSCommand);
                ICollection<PSObject> results = p.Invoke();
                Errors = p.Error;
                p = null;

                return results;
            }

            public ICollection<PSObject> PipelineInvoke(Command EMSCommand)
            {
                //http://go.microsoft.com/fwlink/?LinkId=135145
                if (r == null)
                {
                    InitializeRunspace();
                }
                Pipeline p = r.CreatePipeline();
                p.Commands.Add(EMSCommand);

                return p.Invoke();
            }
            #endregion

            /// <summary>
            /// Calling this before any runspace exists throws, because r is still null. Once it has
            /// run, the next call opens a new runspace.
            /// </summary>
            public void Dispose()
            {
                r.Close();
                ri = null;
                r = null;
            }

            /// <summary>
            /// Used to prevent implicit loading of assemblies via RunspaceFactory.CreateRunspace(RunspaceConfiguration).
            /// This solves a bug (?) where Microsoft.Exchange.Data.dll is loaded dynamically without any way to specify Version and Culture.
            /// Dynamically loaded, FYI, means unmanaged code tries to resolve this... looks like Assembly.LoadFrom("name + ".dll") and maybe Assembly.LoadWithPartialName(type.Name + ".dll") as well.
            /// </summary>
            private static System.Reflection.Assembly AssemblyResolver(object p, ResolveEventArgs args)
            {
                // Returning null declines to resolve the assembly, so the load fails instead of
                // picking up an unwanted version.
                return null;
            }
        }
        #endregion
    }
}
