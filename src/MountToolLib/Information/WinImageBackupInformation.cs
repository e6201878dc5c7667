using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MountToolLib.Information
{
  /// <summary>
  /// One Windows image backup: a "Backup yyyy-MM-dd HHmmss" folder under
  /// WindowsImageBackup\&lt;machine&gt;, holding a disk image (.vhd or .vhdx) of each backed-up drive.
  /// </summary>
  public class WinImageBackupInformation : IBackupInformation, IBackupLocationProperties
  {
    private const string backupFolderPrefix = "Backup ";
    private const string backupFolderDateFormat = "yyyy-MM-dd HHmmss";

    private readonly string backupLocation;
    private readonly string machineName;
    private readonly DateTime dateTime;

    /// <summary>
    /// Reads the backup in the given folder; throws where the folder's name carries no backup
    /// time or the folder holds no disk image.
    /// </summary>
    public WinImageBackupInformation(string backupFolder)
    {
      this.backupLocation = backupFolder;
      this.machineName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(backupFolder));
      string name = System.IO.Path.GetFileName(backupFolder);
      if (!name.StartsWith(backupFolderPrefix, StringComparison.OrdinalIgnoreCase) ||
          !DateTime.TryParseExact(name.Substring(backupFolderPrefix.Length), backupFolderDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out this.dateTime))
        throw new ApplicationException("Not a Windows image backup folder: " + backupFolder);
      if (DiskImages.Length == 0)
        throw new ApplicationException("The backup holds no disk image: " + backupFolder);
    }

    public string BackupLocation
    {
      get { return this.backupLocation; }
    }

    public string OriginalMachineName
    {
      get { return this.machineName; }
    }

    public DateTime DateTime
    {
      get { return this.dateTime; }
    }

    /// <summary>
    /// One mountable drive for each disk image in the backup folder, in name order.
    /// </summary>
    public IMountableDrive[] AvailableDrives
    {
      get
      {
        string[] images = DiskImages;
        IMountableDrive[] drives = new IMountableDrive[images.Length];
        for (int i = 0; i < images.Length; i++)
          drives[i] = MountToolConfiguration.Instance.GetMountableForSingleVHD(images[i]);
        return drives;
      }
    }

    /// <summary>
    /// A Windows image backup is a backup of its machine's drives; it lists no guests.
    /// </summary>
    public IBackupInformation[] AvailableGuests
    {
      get { return new IBackupInformation[0]; }
    }

    private string[] DiskImages
    {
      get
      {
        List<string> images = new List<string>();
        foreach (string file in Directory.GetFiles(this.backupLocation))
        {
          if (Providers.VHD.VHDBackupHelper.IsVhdOrVhdx(file))
            images.Add(file);
        }
        images.Sort(StringComparer.OrdinalIgnoreCase);
        return images.ToArray();
      }
    }
  }
}
