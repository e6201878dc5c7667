/*
 * Declares the same signature as IEngineHasWizardDestinationControls, so one public method can
 * implement both interfaces.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines
{
    public interface IEngineHandlesDestinationWizardControl
    {
        SettingContainer UI_GetDestinationWizardControl(BackupDestination destination);
    }
}
