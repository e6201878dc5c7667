using System.ServiceProcess;
using WelmeVio.BA.ServiceProcess;

namespace PrineRexUpdateService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks until the service control manager stops this service.
            ServiceBase.Run(new PrineRexUpdateService());                   
        }
    }
}
