/*
 * Holds a list of drive descriptions, returns it whole or filtered to fixed or network drives, and
 * writes it to or reads it from a binary stream. Save and Load share one record layout, and Load
 * appends to the current list rather than replacing it.
 */
using System.Collections.Generic;
using System.IO;

using WelmeVio.IO;

using DriveType = WelmeVio.IO.DriveType;

namespace WelmeVio.FileCatalogue
{
  public class DriveInfoProvider : IDriveInfoProvider
  {
    private List<IDriveInfo> listDriveInfos;

    public DriveInfoProvider()
    {
      listDriveInfos = new List<IDriveInfo>();
    }

    /// <summary>
    /// Copies the other provider's drives into a new list, so later adds here leave the source's
    /// list unchanged.
    /// </summary>
    public DriveInfoProvider(IDriveInfoProvider provider)
    {
      listDriveInfos = new List<IDriveInfo>(provider.GetAllDriveInfos());
    }

    public void AddDriveInfo(IDriveInfo driveInfos)
    {
      listDriveInfos.Add(driveInfos);
    }

    public int Count
    {
      get { return listDriveInfos.Count; }
    }

    #region IDriveInfoProvider Members

    public List<IDriveInfo> GetLocalDriveInfos()
    {
      List<IDriveInfo> localDriveInfos = new List<IDriveInfo>();
      foreach (IDriveInfo driveInfo in listDriveInfos)
      {
        if (driveInfo.DriveType == DriveType.Fixed)
        {
          localDriveInfos.Add(driveInfo);
        }
      }

      return localDriveInfos;
    }

    public List<IDriveInfo> GetAllDriveInfos()
    {
      // Returns the internal list itself, so a caller's changes alter this provider's contents and
      // Count.
      return listDriveInfos;
    }

    public List<IDriveInfo> GetNetworkDriveInfos()
    {
      List<IDriveInfo> networkDriveInfos = new List<IDriveInfo>();
      foreach (IDriveInfo driveInfo in listDriveInfos)
      {
        if (driveInfo.DriveType == DriveType.Network)
        {
          networkDriveInfos.Add(driveInfo);
        }
      }

      return networkDriveInfos;
    }

    #endregion IDriveInfoProvider Members

    #region IDriveInfoProvider Members

    /// <summary>
    /// Layout is an Int32 count, then per drive a UInt32 drive type and three length-prefixed
    /// strings: letter, label, UNC path.
    /// </summary>
    public void Save(BinaryWriter bstream)
    {
      bstream.Write(Count);
      foreach (IDriveInfo driveInfo in listDriveInfos)
      {
        bstream.Write((uint)driveInfo.DriveType);
        bstream.Write(driveInfo.DriveLetter);
        bstream.Write(driveInfo.DriveLabel);
        bstream.Write(driveInfo.UNCPath);
      }
    }

    public void Load(BinaryReader bstream)
    {
      // Loading the same stream twice duplicates every entry, since the list is never cleared.
      int count = bstream.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        DriveType driveType = (DriveType)bstream.ReadUInt32();
        string driveLetter = bstream.ReadString();
        string driveLabel = bstream.ReadString();
        string uncPath = bstream.ReadString();

        // The constructor takes the UNC path before the label, the reverse of the stream order.
        DriveInfo driveInfo = new DriveInfo(driveLetter, uncPath, driveLabel, driveType);

        AddDriveInfo(driveInfo);
      }
    }

    #endregion IDriveInfoProvider Members
  }
}
