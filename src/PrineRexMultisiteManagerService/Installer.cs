/*
 * Registers the Windows service at install time: it runs as LocalSystem, starts automatically, and
 * takes its names from MultisiteManagerService.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace PrineRexMultisiteManagerService
{
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        public Installer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.PrineRexMultisiteManagerService = new System.ServiceProcess.ServiceInstaller();
            
            // serviceProcessInstaller
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;

            // PrineRexMultisiteManagerService
            this.PrineRexMultisiteManagerService.DisplayName = MultisiteManagerService.MultisiteManagerDisplayName;
            this.PrineRexMultisiteManagerService.ServiceName = MultisiteManagerService.MultisiteManagerServiceName;
            this.PrineRexMultisiteManagerService.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // Installer
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller,
                this.PrineRexMultisiteManagerService});
        }

        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller PrineRexMultisiteManagerService;
    }
}
