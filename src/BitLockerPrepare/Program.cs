using System;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.PrineRex;
using WelmeVio.Runtime.Remoting;

namespace BitLockerPrepare
{
    /// <summary>
    /// BitLocker encryption of a job's backup media, started for the job (its name, the first
    /// argument): one instance at a time; it fetches the job from the service and shows its media.
    /// </summary>
    public class Program : PrineRexExceptionCatchingProgram
    {
        private readonly string[] args;

        [STAThread]
        private static void Main(string[] args)
        {
            bool onlyInstance;
            using (Mutex instance = new Mutex(true, "BitLockerPrepare", out onlyInstance))
            {
                if (!onlyInstance)
                {
                    MessageBox.Show(string.Format(BitLockerPrepareForm.lsAnotherInstanceRunning, Application.ProductName));
                    return;
                }
                new Program(args).Main();
            }
        }

        public Program(string[] args)
        {
            this.args = args;
        }

        protected override void PostInitialize()
        {
            WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
            BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();
            StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
            SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);
            FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
        }

        protected override Form CreateMainForm()
        {
            Application.EnableVisualStyles();
            BackupJob job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(args[0]);
            BitLockerPrepareForm form = new BitLockerPrepareForm();
            form.Setup(job);
            return form;
        }
    }
}
