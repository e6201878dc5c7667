using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.IO;

namespace MountToolLib.Information
{
  /// <summary>
  /// The mount tool UI's search for the backups it can mount from: the Windows image backups kept
  /// on a drive or in a folder (its WindowsImageBackup folder, one sub-folder a machine), machine
  /// by machine in name order, newest first, at most MaxRestorePoints of each machine (0: all).
  /// Every snapshot type lists them: the Hyper-V guests inside a host's image backup are not read
  /// here.
  /// </summary>
  public class BackupSearch
  {
    private const string windowsImageBackupFolder = "WindowsImageBackup";

    public int MaxRestorePoints { get; set; }

    public List<IBackupInformation> GetAvailableBackups(DriveLetter driveLetter, SnapshotTypes snapshotTypes, out int numBackupsSkipped, out Dictionary<IBackupLocationProperties, Exception> corruptedBackups)
    {
      return GetAvailableBackups(driveLetter.Path, snapshotTypes, out numBackupsSkipped, out corruptedBackups);
    }

    /// <summary>
    /// The backups under path: the folder holding a WindowsImageBackup folder, or a folder inside
    /// one. A backup folder that can't be read goes to corruptedBackups with why; the backups
    /// beyond a machine's limit are counted in numBackupsSkipped.
    /// </summary>
    public List<IBackupInformation> GetAvailableBackups(string path, SnapshotTypes snapshotTypes, out int numBackupsSkipped, out Dictionary<IBackupLocationProperties, Exception> corruptedBackups)
    {
      List<IBackupInformation> backups = new List<IBackupInformation>();
      numBackupsSkipped = 0;
      corruptedBackups = new Dictionary<IBackupLocationProperties, Exception>();

      string imageFolder = System.IO.Path.Combine(path, windowsImageBackupFolder);
      if (!Directory.Exists(imageFolder))
        imageFolder = System.IO.Path.Combine(Providers.VHD.VHDBackupHelper.TrimWindowsImageBackupFolderFromPath(path), windowsImageBackupFolder);
      if (!Directory.Exists(imageFolder))
        return backups;

      string[] machineFolders = Directory.GetDirectories(imageFolder);
      Array.Sort(machineFolders, StringComparer.OrdinalIgnoreCase);
      foreach (string machineFolder in machineFolders)
      {
        List<IBackupInformation> machineBackups = new List<IBackupInformation>();
        foreach (string backupFolder in Directory.GetDirectories(machineFolder))
        {
          try
          {
            machineBackups.Add(new WinImageBackupInformation(backupFolder));
          }
          catch (Exception e)
          {
            corruptedBackups[new CorruptedBackupLocation(backupFolder)] = e;
          }
        }
        machineBackups.Sort((x, y) => y.DateTime.CompareTo(x.DateTime));
        if (MaxRestorePoints > 0 && machineBackups.Count > MaxRestorePoints)
        {
          numBackupsSkipped += machineBackups.Count - MaxRestorePoints;
          machineBackups.RemoveRange(MaxRestorePoints, machineBackups.Count - MaxRestorePoints);
        }
        backups.AddRange(machineBackups);
      }
      return backups;
    }

    private class CorruptedBackupLocation : IBackupLocationProperties
    {
      private readonly string location;

      public CorruptedBackupLocation(string location)
      {
        this.location = location;
      }

      public string BackupLocation
      {
        get { return this.location; }
      }
    }
  }
}
