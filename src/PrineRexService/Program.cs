using System.ServiceProcess;
using System.Windows.Forms;
using WelmeVio.PrineRex;
using WelmeVio.Runtime.Remoting;
using WelmeVio.VSSInterop;

namespace PrineRexService
{
    public class Program : PrineRexExceptionCatchingProgram
    {
        static void Main(string[] args)
        {
            // Extra security so service can write to Application event log
            try
            {
                ComSecurity.InitializeSecurity();
            }
            catch (System.DllNotFoundException)
            {
                // COM (ole32) exists only on Windows; elsewhere the service runs without it.
            }

            new Program().Main();
        }

        protected override Form CreateMainForm()
        {
            // With no main form, the base program runs as a plain service host.
            return null;
        }

        protected override void PreInitialize()
        {
        }

        protected override void PostInitialize()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new PrineRexService() };
            // Run blocks until the service stops; cleanup in PostFinalize comes after it.
            ServiceBase.Run(ServicesToRun);
        }

        protected override void PostFinalize()
        {
            RemotingConfigurationEx.CleanupChannels();
        }

    }
}
