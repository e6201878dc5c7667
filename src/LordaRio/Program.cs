using System;
using System.Windows.Forms;
using eswrapper;
using LordaRio.ServiceClasses;
using LordaRio.UI;

namespace LordaRio
{
    /// <summary>
    /// The Exchange database browser's start: the controller that passes the commands between the
    /// screens (its Exchange connections through eswrapper, logging beside the program's log) and
    /// the main window, registered with it.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            UGController controller = new UGController(new ESWrapper());
            controller.EsWrapper.InitLog(LordaRio.ServiceClasses.Logger.LogFolder);
            LordaRio.ServiceClasses.Logger.Log(LogType.Info, "Start");

            DbMainForm form = new DbMainForm(controller);
            controller.Register(form);
            Application.Run(form);
        }
    }
}
