/*
 * Registers the service through RunInstaller. It then overwrites the designer's fixed service name
 * and display name with values that BAService derives from the update service type.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using WelmeVio.BA.ServiceProcess;

namespace PrineRexUpdateService {
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer {
        public ProjectInstaller() {
            
            InitializeComponent();

            // Set the service name based on the bitness
            BAServiceType serviceType = BAService.GetUpdateServiceType();
            this.PrineRexUpdateService.ServiceName = BAService.GetServiceName(serviceType);
            this.PrineRexUpdateService.DisplayName = BAService.GetServiceDisplayName(serviceType);
        }
    }
}
