using WelmeVio.FileCatalogue.BackupManagement;

namespace MountToolLib.Providers.VSS
{
  /// <summary>
  /// Makes the collector that finds a Hyper-V guest's disk chains: the one that asks Hyper-V's WMI
  /// provider by the guest's id.
  /// </summary>
  public static class GuestInfoCollectorFactory
  {
    public static IHyperVGuestInfoCollector NewGuestInfoCollector()
    {
      return new WMIBasedHyperVGuestInfoCollector();
    }
  }
}
