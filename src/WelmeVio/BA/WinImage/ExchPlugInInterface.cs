/*
 * Coordinates an Exchange consistency check with a separate plug-in executable through a shared
 * registry key under HKLM. PreRun starts BAExchPlugIn.exe with /service, starts the VSS service
 * and has RegistryComms publish a parameters filename and a waitingOnWsb status. Run then polls
 * that status, and once it reads waitingOnChecker it reads the parameters file, runs
 * ExchangeConsistencyChecker and writes completedSuccess or completedFailure back. PostRun removes
 * the registry values, stops the service and launches the executable with /unregserver. Stop ends
 * the Run loop from another thread through StopEvent, and Report exposes the checker's results.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.Win32;

using WelmeVio.Data;
using WelmeVio.IO;
using WelmeVio.Preferences;
using WelmeVio.Logging;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IO;
using WelmeVio.BA.ServiceProcess;
using WelmeVio.BA.SupportedApplications.Exchange;
using WelmeVio.BA.IO.RecoveryType;
using WelmeVio.RecoverAssist;
using WelmeVio.Software;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Interprocess communication between the VSS Exchange/msftesql plug-in and the PrineRex backup process
	/// </summary>
	[Serializable]
	public class ExchPlugInInterface
	{
        /// <summary>
        /// Holds the registry key that both sides read and write; it is opened in the constructor,
        /// so constructing this class needs write access to HKLM.
        /// </summary>
        private RegistryComms reg;
		private ExchangeConsistencyChecker checker;
        /// <summary>
        /// Signalled by Stop, but Run resets it on entry, so only a Stop that arrives after Run has
        /// begun ends the loop.
        /// </summary>
        private ManualResetEvent StopEvent = new ManualResetEvent(false);

        /// <summary>
		/// Constructor
		/// </summary>
		public ExchPlugInInterface()
		{
			reg = new RegistryComms();
			checker = new ExchangeConsistencyChecker();
		}

		/// <summary>
		/// Gets the ExchangeCheckSection report
		/// </summary>
		public ExchangeCheckSection Report
		{
			get
			{
				return checker.Report;
			}
		}

        public void Stop()
        {
            this.StopEvent.Set();
        }

        private string GetServiceExeName()
        {
            BasicPreferences prefs = BasicPreferences.GetInstance();
            // Example: an InstallationPath of C:\App gives C:\App\BAExchPlugIn.exe.
            string filename = Path.Combine(prefs.InstallationPath, "BAExchPlugIn.exe");
            return filename;
        }

        private Process StartServiceExe(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(this.GetServiceExeName(), args);
            info.UseShellExecute = false;
            Process p = new Process();
            p.StartInfo = info;
            p.Start();
            return p;
        }

        public void PreRun(string jobKey)
        {
            Process p = this.StartServiceExe("/service");
            // Waits at most 20 seconds for the /service run; the exit code is not checked, and a
            // process still running after that is left running.
            p.WaitForExit(20*1000);
            // The registry values are written only after the service has been started, so the
            // status reads waitingOnWsb only once the service is up.
            BAService.ServiceStart(BAServiceType.VSS, 60);
            this.reg.SetUp(jobKey);
        }

        public void PostRun()
        {
            // Undoes PreRun in reverse order: the registry values go first, then the service is
            // stopped, and then /unregserver is launched without waiting for it.
            this.reg.TearDown();
            BAService.ServiceStop(BAServiceType.VSS, 60);
            this.StartServiceExe("/unregserver");
        }

        public enum PlugInStatus
		{
			invalid = 0,
			waitingOnWsb,
			waitingOnChecker,
			running,
			completedSuccess,
			completedFailure,
			acknowledgedComplete,
			errorNoFilename,
			errorCouldNotWriteFile,
		}

        [Serializable]
        public class ParametersFile
        {
            public readonly string WriterMetadata;
            public readonly string ComponentName;
            public readonly string ComponentLogicalPath;
            public readonly string[] Volumes, Snapshots;

            /// <summary>
            /// Tries to open the file up to five times, sleeping 5 seconds after each IOException.
            /// A file still locked by its writer therefore gets about 20 seconds before the fifth
            /// failure is rethrown.
            /// </summary>
            public ParametersFile(string filename)
            {
                StreamReader s = null;
                for (int i = 5; i != 0; i--)
                {
                    try
                    {
                        s = new StreamReader(filename, true);
                        break;
                    }
                    catch (IOException)
                    {
                        if (i <= 1)
                            throw;
                    }
                    Thread.Sleep(5 * 1000);
                }
                this.ComponentName = s.ReadLine();
                this.ComponentLogicalPath = s.ReadLine();
                // int.Parse throws on a missing or non-numeric count line; in Run that exception
                // is recorded as a general error and the status becomes completedFailure.
                int c = int.Parse(s.ReadLine());
                this.Volumes = new string[c];
                this.Snapshots = new string[c];
                for (int i = 0; i < c; i++)
                {
                    this.Volumes[i] = s.ReadLine();
                }
                for (int i = 0; i < c; i++)
                {
                    this.Snapshots[i] = s.ReadLine();
                }
                this.WriterMetadata = s.ReadToEnd();
                s.Close();
            }
        }

        [Serializable]
        public class RegistryComms
        {
            public RegistryComms()
            {
                RegistryKey regLM = Registry.LocalMachine.OpenSubKey(BASE_KEY, true);
                this.regBAParentKey = regLM.CreateSubKey(BA_KEY, RegistryKeyPermissionCheck.Default);
                this.regBATempKey = this.regBAParentKey.CreateSubKey(TEMP_KEY, RegistryKeyPermissionCheck.Default);
                // Creating the object resets any leftover status to invalid.
                this.Status = PlugInStatus.invalid;
            }

            public PlugInStatus Status
            {
                get
                {
                    // A missing Status value falls back to invalid.
                    return (PlugInStatus)this.regBATempKey.GetValue("Status", PlugInStatus.invalid);
                }
                set
                {
                    this.regBATempKey.SetValue("Status", (int)value, RegistryValueKind.DWord);
                }
            }

            public string WriterMetadataFilename
            {
                get
                {
                    return this.metadataFilename;
                }
            }

            public void SetUp(string jobKey)
            {
                BasicPreferences pref = BasicPreferences.GetInstance();
                // Example: a jobKey of "J1" gives Exch-J1.txt under the temp path, and that path
                // is published as the Filename value for the other side to find.
                this.metadataFilename = Path.Combine(pref.TempPath, "Exch-" + jobKey + ".txt");
                this.regBATempKey.SetValue("Filename", this.metadataFilename, RegistryValueKind.String);
                this.Status = PlugInStatus.waitingOnWsb;
                ApplicationSupportRegistry.RegisterApplication(this.exchangeGuid, "Exchange", true);
                // The previous CLSID is saved before it is overwritten, so that TearDown can put
                // it back.
                this.oldCLSID = ApplicationSupportRegistry.GetCLSID(this.exchangeGuid);
                ApplicationSupportRegistry.SetCLSID(this.exchangeGuid, "AECFBD91-3BB5-438D-9D7D-84ADB9649A5F");
            }

            public void TearDown()
            {
                // Deleting the temp key also removes the Filename and Status values. If oldCLSID
                // is null, because SetUp never ran or there was no previous CLSID, the CLSID entry
                // is deleted instead of being restored.
                this.regBAParentKey.DeleteSubKeyTree(TEMP_KEY);
                if (this.oldCLSID != null)
                {
                    try
                    {
                        // Restore the old one
                        ApplicationSupportRegistry.SetCLSID(this.exchangeGuid, this.oldCLSID);
                    }
                    catch
                    {
                        // Don't care
                    }
                }
                else
                {
                    // Remove the key we wrote
                    ApplicationSupportRegistry.DeleteCLSID(this.exchangeGuid);
                }
            }

            private static readonly string BASE_KEY = @"SOFTWARE\Cortex I.T";
            private const string BA_KEY = "PrineRex";
            private const string TEMP_KEY = "WsbExchTemp";
            private string metadataFilename;
            private RegistryKey regBAParentKey, regBATempKey;
            private Guid exchangeGuid = WelmeVio.Replicator.VssFactory.VssApplicationSupport.WriterGuids.Exchange;
            private string oldCLSID;
        }

		/// <summary>
		/// Entry point into the plugin library
		/// </summary>
		public void Run()
		{
            this.StopEvent.Reset();

            // Checks the status every 100 ms, and DoEvents pumps Windows messages between checks.
            while (!this.StopEvent.WaitOne(100, true))
            {
                System.Windows.Forms.Application.DoEvents();
                // Only waitingOnChecker triggers work. Nothing in this class writes that value, so
                // it has to come from the other writer of the key.
                if (this.reg.Status == PlugInStatus.waitingOnChecker)
                {
                    // The status is set to running before parsing, so the next poll does not start
                    // the same check a second time.
                    this.reg.Status = PlugInStatus.running;
                    // Run the ExchangeCheck
                    try
                    {
                        ParametersFile p = new ParametersFile(this.reg.WriterMetadataFilename);
                        this.reg.Status = checker.CheckConsistencyWSB(p.WriterMetadata, p.Volumes, p.Snapshots)
							? PlugInStatus.completedSuccess : PlugInStatus.completedFailure;
                    }
                    catch (Exception e)
                    {
                        // Any failure, including a fifth failed open or a malformed file, is added
                        // to the report and shown as completedFailure; the loop keeps running.
                        checker.AddGeneralError(e);
                        this.reg.Status = PlugInStatus.completedFailure;
                    }
                }
            }
		}
    }
}
