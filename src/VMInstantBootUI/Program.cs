using System;
using System.Windows.Forms;
using VMInstantBoot;

namespace VMInstantBootUI
{
    /// <summary>
    /// Starts VM Instant Boot's window (-b: the backups folder to open) with the daemons and the
    /// encryption helper VMInstantBoot's console start sets up; it stays in the tray while
    /// encrypted backups are mounted.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            CommandLineOptionsUI options = InstantBootHelper.ParseCommandLineOptions<CommandLineOptionsUI>(args);
            InstantBootHelper.InitInstantBootProcess(false, encryptionHelper =>
            {
                MainForm form = new MainForm(encryptionHelper, options.BackupsFolder);
                form.FormClosing += form.MainForm_FormClosing;
                Application.Run(new MainApplicationContext(form));
            });
        }
    }
}
