/*
 * Strips a Windows image-backup folder from a path typed into a validated field, passing the text
 * to VHDBackupHelper.TrimWindowsImageBackupFolderFromPath and returning its result.
 */
using System;
using WelmeVio.Windows.Forms.Validation.Converters;
using MountToolLib.Providers.VHD;

namespace MountToolUI.MountImageWizard.Controls.WizardSteps.ChooseSnapshotStep
{
    public class TrimWindowsImageBackupFolderConverter : IConverter
    {
        #region IConverter Members

        public string Convert(string textToConvert)
        {
            return VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(textToConvert);
        }

        #endregion
    }
}
