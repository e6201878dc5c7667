/*
 * Returns expandable setting controls for a given destination, as an array.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines
{
    public interface IEngineHasDestinationControls
    {
        ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination destination);
    }
}
