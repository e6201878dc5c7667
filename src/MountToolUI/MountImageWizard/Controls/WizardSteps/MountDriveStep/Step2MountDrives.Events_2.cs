/*
 * Asks the user whether export may overwrite existing files, and reports the answer back through
 * the event arguments.
 */
using System.Text;
using System.Windows.Forms;
using MountToolLib;
using WelmeVio.Traverser;
using WelmeVio.Windows.Forms.Popups;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Validation;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.MountDriveStep
{
    public partial class Step2MountDrives
    {
        private void guestSaveAs_FilesToBeOverwrittenWarning(object sender, FilesToBeWrittenWarningEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // For example, two conflicts give four lines: the first message, each conflicting
            // logical path, then the question.
            sb.AppendLine(lsOverWriteWarningMsg1);

            foreach (Path conflictPath in e.FileList)
            {
                sb.AppendLine(conflictPath.LogicalPath);
            }

            sb.AppendLine(lsOverWriteWarningMsg2);            

            DialogResult result;
            using (WarningPopup warning = new WarningPopup(lsOverWriteWarningTitle, sb.ToString()))
            {
                result = warning.ShowDialog(this);
            }

            // Only Cancel stops the overwrite; any other dialog result counts as consent.
            if (result == DialogResult.Cancel)
            {
                e.OverWrite = false;
            }
            else
            {
                e.OverWrite = true;
            }
        }
    }
}
