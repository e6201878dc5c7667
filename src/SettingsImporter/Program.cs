/*
 * Starts the settings import tool. The first argument becomes the file to import only when it
 * names an existing file. The base Main then builds the form from that path, and exceptions get a
 * popup after the base handling.
 */
using System;
using System.Windows.Forms;
using WelmeVio.PrineRex.Diagnostics.UI;
using WelmeVio.PrineRex;
using System.IO;

namespace SettingsImporter
{
    class Program : PrineRexExceptionCatchingProgram
    {
        string fileToImport;

        public string FileToImport
        {
            get { return fileToImport; }
            set { fileToImport = value; }
        }

        [STAThread]
        static void Main(string[] args)
        {
            Program program = new Program();
            // Without a valid argument fileToImport stays null, and the form receives null.
            if (args.Length > 0)
            {
                if (File.Exists(args[0]))
                    program.FileToImport = args[0];
            }

            program.Main();
        }

        protected override Form CreateMainForm()
        {
            return new SettingsMigratorForm(this.fileToImport);
        }

        protected override void HandleException(WelmeVio.ExceptionCatchMethod method, string exceptionTypeDescription, object exceptionObject)
        {
            base.HandleException(method, exceptionTypeDescription, exceptionObject);

            Exception exception = exceptionObject as Exception;
            // Non-Exception objects get only the base handling.
            if (exception == null)
                return;

            using (ExceptionPopup popup = new ExceptionPopup(exception))
            {
                popup.ShowDialog();
            }
        }
    }
}
