using System;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Core.CapabilitiesManagement;

namespace WelmeVio.RalledexDestination
{
    /// <summary>
    /// The part of the destination capability the other constructors chain to.
    /// </summary>
    public partial class RalledexDestinationCapability : CapabilityBase<BackupDestination>
    {
        public RalledexDestinationCapability(Boolean selectedByDefault)
        {
            this.SelectedByDefault = selectedByDefault;
        }
    }
}
