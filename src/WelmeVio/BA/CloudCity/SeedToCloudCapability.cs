/*
 * Declares a capability over BackupDestination with no members beyond those of CapabilityBase.
 */
using WelmeVio.Core.CapabilitiesManagement;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Images;

namespace WelmeVio.BA.CloudCity
{
  public class SeedToCloudCapability : CapabilityBase<BackupDestination>
  {
    public SeedToCloudCapability()
    {
    }
  }
}
