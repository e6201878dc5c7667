/*
 * Finds the virtual disks attached to a running Hyper-V guest through WMI and expands each into
 * its parent chain. The guest is located by a Name partial path built from the XML file name, its
 * storage settings are filtered to .vhd and .vhdx host resources, and GetVDChains asks the image
 * management service for each disk's parent. The XML-file and backup-document arguments of the
 * interface methods are not used. Errors are logged as warnings and yield an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WelmeVio.Logging;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.HyperV;
using WelmeVio.WMI;
using WelmeVio.IO;
using WelmeVio.Text;

namespace MountToolLib.Providers.VSS
{
  /// <summary>
  /// Collects info about Guest image used by HyperV
  /// </summary>
  public class WMIBasedHyperVGuestInfoCollector : IHyperVGuestInfoCollector
  {
    public WMIBasedHyperVGuestInfoCollector()
    {
    }

    public List<List<string>> DetectVirtualDisksWhichAreUsed(string guestId, string vssMetadataXMLForHyperV)
    {
      return DetectVirtualDisksWhichAreUsed(guestId, null, vssMetadataXMLForHyperV);
    }

    /// <summary>
    /// The file name without extension is taken as the guest's WMI Name, so "C:\x\E49B57BB-….xml"
    /// produces the partial path Name="E49B57BB-…".
    /// </summary>
    public List<List<string>> DetectVirtualDisksWhichAreUsed(string guestXmlFullPath, IEnumerable<string> knownXmlFilesFullPath, string backupDocumentXml)
    {
      List<List<string>> vdChains = null;
      // Name="E49B57BB-ED50-4140-9BCF-6528799AAB4F
      string guid = Path.GetFileNameWithoutExtension(guestXmlFullPath).ToLowerInvariant();
      List<string> virtualDisks = new List<string>();
      // Partial path without the machine name.
      string partialPath = string.Format("{0}=\"{1}\"", WMIHelper.WMIProperty_Name, guid.ToUpperInvariant());

      try
      {
        Msvm_ComputerSystem guestMachine = Msvm_ComputerSystem.FromWMIPartialPath(partialPath);

        Dictionary<string, IEnumerable<Msvm_StorageAllocationSettingData>> storageSettingsForMachines = new Dictionary<string, IEnumerable<Msvm_StorageAllocationSettingData>>();

        Msvm_VirtualSystemSettingData settingDataForGuestMachine = guestMachine.GetSettingData();
        IEnumerable<Msvm_StorageAllocationSettingData> storageSettingsForMachine = settingDataForGuestMachine.StorageSettings;
        // Keyed by the settings' element name, this holds a single entry; the loop below reads the
        // first host resource of every disk-backed setting.
        storageSettingsForMachines[settingDataForGuestMachine.ElementName] = storageSettingsForMachine;

        foreach ( IEnumerable<Msvm_StorageAllocationSettingData> storageSettings in storageSettingsForMachines.Values )
        {
          virtualDisks.AddRange(storageSettings.Where(setting => IsVirtualDiskSetting(setting)).Select(setting => { return setting.HostResource[0]; }));
        }

        vdChains = GetVDChains(virtualDisks);
      }
      catch ( Exception ex )
      {
        EventLog.LogError(ErrorLevel.Warning, GetType().Name, "", string.Format("Failed to get virtual disks for '{0}'", guestXmlFullPath), ex);
        vdChains = new List<List<string>>();
      }

      return vdChains;
    }

    /// <summary>
    /// componentXml is ignored; scanning uses the same WMI lookup as a normal detection.
    /// </summary>
    public List<List<string>> DetectVirtualDisksWhichAreUsedForScan(string guestXmlFullPath, IEnumerable<string> knownXmlFilesFullPath, string componentXml)
    {
      return DetectVirtualDisksWhichAreUsed(guestXmlFullPath, knownXmlFilesFullPath, null);
    }

    private bool IsVirtualDiskSetting(Msvm_StorageAllocationSettingData storageSetting)
    {
      bool isVirtualDisk = false;

      if ( storageSetting != null && storageSetting.HostResource != null && storageSetting.HostResource.Length > 0 && !storageSetting.HostResource[0].IsNullOrWhiteSpace() )
      {
        // Both suffixes are needed because a path ending in "vhdx" does not end in "vhd".
        if ( storageSetting.HostResource[0].EndsWith("vhd", StringComparison.InvariantCultureIgnoreCase) || storageSetting.HostResource[0].EndsWith("vhdx", StringComparison.InvariantCultureIgnoreCase) )
        {
          isVirtualDisk = true;
        }
      }
      return isVirtualDisk;
    }

    /// <summary>
    /// First walks every disk and its ancestors breadth-first, recording each path's parent once so
    /// shared bases are queried only once, then rebuilds one chain per input path by following that
    /// map.
    /// </summary>
    private List<List<string>> GetVDChains(IEnumerable<string> vdPaths)
    {
      List<List<string>> vdChains = new List<List<string>>();

      Dictionary<string, string> vdPathsToParents = new Dictionary<string, string>();
      Queue<string> remainingPaths = new Queue<string>(vdPaths);
      string parent;

      while ( remainingPaths.Count > 0 )
      {
        string vdPath = remainingPaths.Dequeue();

        // Seen-check is case-insensitive, matching how the chain walk looks paths up below.
        if ( !vdPathsToParents.Keys.Any(key => key.Equals(vdPath, StringComparison.CurrentCultureIgnoreCase)) )
        {
          Msvm_VirtualHardDiskSettingData vdSettings = null;
          try
          {
            vdSettings = Msvm_ImageManagementService.Instance.GetVirtualHardDiskSettingData(vdPath);
          }
          catch ( Exception ex )
          {
            EventLog.LogError(ErrorLevel.Warning, GetType().Name, "", string.Format("Failed to get settings for '{0}'", vdPath), ex);
          }
          // A failed or empty lookup records an empty parent, which ends that chain at this disk.
          parent = vdSettings == null ? string.Empty : vdSettings.ParentPath;
          vdPathsToParents[vdPath] = parent;

          if ( !parent.IsNullOrWhiteSpace() )
            remainingPaths.Enqueue(parent);
        }
      }

      // Chains follow the input order, and a disk listed twice gets two identical chains.
      foreach ( string vdPathD in vdPaths )
      {
        List<string> newChain = new List<string>();
        vdChains.Add(newChain);
        EventLog.AlternateLog(GetType().Name, "Starting new chain");
        string path = vdPathD;

        while ( !path.IsNullOrWhiteSpace() )
        {
          newChain.Add(path);
          EventLog.AlternateLog(GetType().Name, string.Format("Adding virtual disk to chain: {0}", path));

          // For a.avhdx whose parent is b.vhdx with no parent, this yields [a.avhdx, b.vhdx]; the
          // walk ends when no parent is found.
          path = vdPathsToParents.Where(kvp => { return (kvp.Key.Equals(path, StringComparison.CurrentCultureIgnoreCase)); }).Select(kvp => kvp.Value).FirstOrDefault();
        }
      }

      return vdChains;
    }
  }
}
