/*
 * Builds, for one Hyper-V guest snapshot XML file, a list of virtual disk chains: each chain
 * starts with the path of one drive the snapshot lists and then gains the paths of the same device
 * in each ancestor snapshot. The two public entry points read the guest file, seed one chain per
 * drive keyed by its device info, and hand the parent snapshot to BuildUpVirtualDisksChain. That
 * method recurses up the parent IDs, appending to the shared dictionary it receives by reference.
 * Failures are logged and whatever chains were gathered so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MountToolLib.Providers.VSS
{
  using WelmeVio.FileCatalogue.BackupManagement;
  using MountToolLib.Providers.VHD;
  using MountToolLib.Providers.VSS.Writers;
  using WelmeVio.Logging;
  using MountToolLib.Providers.GuestSnapshot;

  public class SimpleHyperVGuestInfoCollector : IHyperVGuestInfoCollector
  {
    public SimpleHyperVGuestInfoCollector()
    {
    }

    /// <summary>
    /// Returns one chain per drive of the guest snapshot, ordered from the guest's own disk to its
    /// oldest found ancestor; an empty or null path gives an empty list.
    /// </summary>
    public List<List<string>> DetectVirtualDisksWhichAreUsed(string guestXmlFullPath, IEnumerable<string> knownXmlFilesFullPath, string backupDocumentXml)
    {
      if ( string.IsNullOrEmpty(guestXmlFullPath) )
        return new List<List<string>>();

      // Keyed by device so ancestor drives can be matched to the chain they extend; Dictionary.Add
      // throws on a repeated device, which the catch turns into a partial result.
      Dictionary<DriveDeviceInfo, List<string>> virtualDisksChain = new Dictionary<DriveDeviceInfo, List<string>>();

      try
      {
        HyperVSnapshotXMLDataProvider xmlData = new HyperVSnapshotXMLDataProvider();
        xmlData.LoadHyperVSnapshotXMLFile(guestXmlFullPath);

        BackupComponentData backupDocument = null;

        // With no backup document XML the snapshot is read with null component data.
        if ( backupDocumentXml != null )
        {
          XmlDocument xml = new XmlDocument();
          xml.LoadXml(backupDocumentXml);
          backupDocument = new BackupComponentData((BackupComponentsXMLData)new BackupComponentsXMLDataParser().GetXMLDataFromXMLDocument(xml));
        }

        SnapshotBackupInformation info = xmlData.GetBackupInformation(backupDocument);

        foreach ( GuestSnapshotDriveInfo driveInfo in info.Drives )
        {
          List<string> newChain = new List<string>();
          newChain.Add(driveInfo.LogicalPath);
          virtualDisksChain.Add(driveInfo.DeviceInfo, newChain);

          EventLog.AlternateLog("HyperV", String.Format("Drive from HyperV XML: {0} DeviceInfo: {1}", driveInfo.LogicalPath, driveInfo.DeviceInfo.ToString()));
        }

        // Ancestors are only looked up when at least one chain was seeded, a list of known files
        // was given and the snapshot names a parent that passes the ID checks.
        if ( virtualDisksChain.Count > 0 && knownXmlFilesFullPath != null
             &&  !string.IsNullOrWhiteSpace(info.ParentID) && info.ParentID != "00000000-0000-0000-0000-000000000000" )
        {
          string parentXmlFile = string.Format("{0}.xml", info.ParentID);

          // The parent is found by file name suffix, case-insensitively, and the first match wins;
          // for ID X the name looked for is "X.xml".
          string parentXmlFileFull = knownXmlFilesFullPath.Where(s => s.EndsWith(parentXmlFile, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
          
          if ( !string.IsNullOrEmpty(parentXmlFileFull) )
          {
            // Uses backupDocument, which is null unless backupDocumentXml was given; without it
            // the ancestors are read with null component data.
            GuestComponentData gcd = backupDocument != null ? backupDocument.GetGuestComponentData(info.MachineGUID) : null;
            BuildUpVirtualDisksChain(parentXmlFileFull, knownXmlFilesFullPath, gcd, ref virtualDisksChain);
          }
        }
      }
      catch ( Exception e )
      {
        // Any exception ends the walk but keeps the chains already built, so callers may receive
        // incomplete chains rather than an error.
        EventLog.AlternateLog("HyperV", string.Format("SimpleHyperVGuestInfoCollector.DetectVirtualDisksWhichAreUsed failed while reading: {0} Error: {1}", guestXmlFullPath, e.Message));
      }

      // Drops the device keys; the chains come out in the dictionary's enumeration order.
      return virtualDisksChain.Select(l => { return (l.Value); }).ToList();
    }

    public List<List<string>> DetectVirtualDisksWhichAreUsedForScan(string guestXmlFullPath, IEnumerable<string> knownXmlFilesFullPath, string componentXml)
    {
      if ( string.IsNullOrEmpty(guestXmlFullPath) )
        return new List<List<string>>();

      Dictionary<DriveDeviceInfo, List<string>> virtualDisksChain = new Dictionary<DriveDeviceInfo, List<string>>();

      try
      {
        HyperVSnapshotXMLDataProvider xmlData = new HyperVSnapshotXMLDataProvider();
        xmlData.LoadHyperVSnapshotXMLFile(guestXmlFullPath);
      
        // Unlike the non-scan path, the guest file itself is always read without component data.
        SnapshotBackupInformation info = xmlData.GetBackupInformation((BackupComponentData)null);

        if ( info != null )
        {
          foreach ( GuestSnapshotDriveInfo driveInfo in info.Drives )
          {
            List<string> newChain = new List<string>();
            newChain.Add(driveInfo.LogicalPath);
            virtualDisksChain.Add(driveInfo.DeviceInfo, newChain);

            EventLog.AlternateLog("HyperV", String.Format("Drive from HyperV XML: {0} DeviceInfo: {1}", driveInfo.LogicalPath, driveInfo.DeviceInfo.ToString()));
          }
        }

        // Because the count check comes first, a null info never reaches the ParentID access.
        if ( virtualDisksChain.Count > 0 && knownXmlFilesFullPath != null
             && !string.IsNullOrWhiteSpace(info.ParentID) && info.ParentID != "00000000-0000-0000-0000-000000000000" )
        {
          string parentXmlFile = string.Format("{0}.xml", info.ParentID);

          string parentXmlFileFull = knownXmlFilesFullPath.Where(s => s.EndsWith(parentXmlFile, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

          if ( !string.IsNullOrEmpty(parentXmlFileFull) )
          {
            // Ancestors are read with component data built from componentXml, the same object for
            // every level.
            GuestComponentData gcd = new GuestComponentData(componentXml);
            BuildUpVirtualDisksChain(parentXmlFileFull, knownXmlFilesFullPath, gcd, ref virtualDisksChain);
          }
        }
      }
      catch ( Exception e )
      {
        EventLog.AlternateLog("HyperV", string.Format("SimpleHyperVGuestInfoCollector.DetectVirtualDisksWhichAreUsedForScan failed while reading: {0} Error: {1}", guestXmlFullPath, e.Message));
      }

      return virtualDisksChain.Select(l => { return (l.Value); }).ToList();
    }

    /// <summary>
    /// Reads one ancestor snapshot, appends each of its drive paths to the chain whose device
    /// matches, then recurses into its own parent, so chains grow nearest ancestor first.
    /// </summary>
    protected void BuildUpVirtualDisksChain(string guestXmlFullPath, IEnumerable<string> knownXmlFilesFullPath, GuestComponentData componentData, ref Dictionary<DriveDeviceInfo, List<string>> virtualDisksChain)
    {
      if ( string.IsNullOrEmpty(guestXmlFullPath) )
        return;

      try
      {
        HyperVSnapshotXMLDataProvider xmlData = new HyperVSnapshotXMLDataProvider();
        xmlData.LoadHyperVSnapshotXMLFile(guestXmlFullPath);

        SnapshotBackupInformation info = xmlData.GetBackupInformation(componentData);

        foreach ( GuestSnapshotDriveInfo driveInfo in info.Drives )
        {
          foreach ( KeyValuePair<DriveDeviceInfo, List<string>> kvPair in virtualDisksChain )
          {
            // Drives whose device has no seeded chain are skipped, so a device added only in an
            // ancestor never starts a new chain.
            if ( kvPair.Key == driveInfo.DeviceInfo )
            {
              kvPair.Value.Add(driveInfo.LogicalPath);
              EventLog.AlternateLog("HyperV", string.Format("Adding another virtual disk to chain: {0} DeviceInfo: {1}", driveInfo.LogicalPath, driveInfo.DeviceInfo.ToString()));
              break;
            }
          }
        }

        if ( !string.IsNullOrWhiteSpace(info.ParentID) && info.ParentID != "00000000-0000-0000-0000-000000000000" )
        {
          string parentXmlFile = string.Format("{0}.xml", info.ParentID);

          string parentXmlFileFull = knownXmlFilesFullPath.Where(s => s.EndsWith(parentXmlFile, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
          
          if ( !string.IsNullOrEmpty(parentXmlFileFull) )
          {
            BuildUpVirtualDisksChain(parentXmlFileFull, knownXmlFilesFullPath, componentData, ref virtualDisksChain);
          }
        }
      }
      catch ( Exception e )
      {
        // An error at one level stops the climb there but leaves the paths appended at lower
        // levels in place.
        EventLog.AlternateLog("HyperV", string.Format("SimpleHyperVGuestInfoCollector.BuildUpVirtualDisksChain failed while reading: {0} Error: {1}", guestXmlFullPath, e.Message));
      }

    }
  }
}
