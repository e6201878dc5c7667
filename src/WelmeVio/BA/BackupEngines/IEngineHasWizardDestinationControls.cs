/*
 * Same signature as IEngineHandlesDestinationWizardControl; one public method can satisfy both
 * interfaces.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines
{
    public interface IEngineHasWizardDestinationControls
    {
        SettingContainer UI_GetDestinationWizardControl(BackupDestination destination);
    }
}
