/*
 * Builds a VolumeDetails for one volume. Live disk sizes and the bare-metal flag are read only
 * when no catalogue id is given. In both cases the method walks the VSS writer metadata and adds a
 * link for each top-level component that touches the volume.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.Core;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;
using System.Web.Http.Routing;
using WelmeVio.BA.IO;

namespace WelmeVio.BA.WebAPI.Models
{
  class VolumeDetailsHelper
  {
    /// <summary>
    /// Used space is multiplied by this to estimate the space a backup needs.
    /// </summary>
    static readonly double RequiredBackupSpaceMultiplier = 3.5;

    public static VolumeDetails GatherVolumeDetails(Path volumePath, WriterMetadataCollection wmc, UrlHelper urlHelper, string catalogueId)
    {
      var volume = new VolumeDetails();
      volume.Name = volumePath.LogicalPath;

      if (string.IsNullOrWhiteSpace(catalogueId))
      {
        UpdateVolumeSizeDetails(volumePath, volume);
        volume.BareMetal = IO.RecoveryType.BareMetalVolumesInfo.Instance.IsBareMetalVolume(volumePath);
      }

      var vssComponents = new List<string>();
      foreach (var writer in wmc.Writers)
      {
        // Components of system state writers are left out of the links.
        if (writer.IsSystemStateWriter)
          continue;

        foreach (var component in writer.TopLevelComponents)
        {
          // Each recursive volume name is parsed into a Path and compared with the target; a
          // single match adds the component.
          if (component.VolumesRecursive.Any(volumeName => Path.FromString(volumeName) == volumePath))
          {
            // A catalogue id selects the catalogue route. With no UrlHelper a null is still added,
            // keeping one entry per matching component.
            string link = string.IsNullOrWhiteSpace(catalogueId)
            ? urlHelper == null ? null : urlHelper.Link("VssTreeNodesRoute", new { component.WriterId, component.ComponentName, component.LogicalPath })
            : urlHelper == null ? null : urlHelper.Link("VssTreeNodesByCatalogueRoute", new { catalogueId, component.WriterId, component.ComponentName, component.LogicalPath });
            vssComponents.Add(link);
          }
        }
      }
      volume.VssComponentUrls = vssComponents;

      return volume;
    }

    static void UpdateVolumeSizeDetails(Path volumePath, VolumeDetails details)
    {
      ulong capacity, freeSpace, usedSpace;

      if (WelmeVio.IO.Drive.GetDiskStatistics(volumePath.LogicalPath, out capacity, out freeSpace, out usedSpace))
      {
        details.Capacity = capacity;
        details.Used = usedSpace;
        // For example, 100 GB used gives 350 GB required, and the cast drops any fraction. If the
        // statistics call fails, the size fields stay unset.
        details.RequiredBackupSpace = (ulong)(usedSpace * RequiredBackupSpaceMultiplier);
      }
    }

  }
}
