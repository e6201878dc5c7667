using System;

namespace MountToolLib
{
  /// <summary>
  /// One backup snapshot the mount tool can mount from: the machine it was taken of and when, the
  /// drives it holds and the Hyper-V guests inside it (each a snapshot of its own).
  /// </summary>
  public interface IBackupInformation
  {
    string OriginalMachineName { get; }
    DateTime DateTime { get; }
    /// <summary>The backed-up drives, each mountable; throws ApplicationException where the snapshot keeps none (a guest-level backup).</summary>
    IMountableDrive[] AvailableDrives { get; }
    IBackupInformation[] AvailableGuests { get; }
  }
}
