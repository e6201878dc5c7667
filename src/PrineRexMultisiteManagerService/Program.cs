/*
 * Entry point that runs the manager as a Windows service. Main hands control to the inherited
 * ExceptionCatchingProgram.Main.
 */
using WelmeVio;
using WelmeVio.Logging;
using System.ServiceProcess;
using System.Windows.Forms;
using WelmeVio.Settings;

namespace PrineRexMultisiteManagerService
{
	class Program : ExceptionCatchingProgram
	{
        
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			Program p = new Program();
			p.Main();
		}

        protected override Form CreateMainForm()
        {
            // No window is shown, because the process runs without a user interface.
            return null;
        }

        protected override void PostInitialize()
        {
            ServiceBase[] servicesToRun = new ServiceBase[] { new MultisiteManagerService() };
            // Blocks until the service stops.
            ServiceBase.Run(servicesToRun);
        }
	}
}
