/*
 * Sets up AutoMapper conversions in both directions between the backup engine's selection classes
 * and the Web API's BackupSelection model. Going out, each of the volume, system, file and VSS
 * subclass maps inherits one base map, which sets SelectionType from the object's runtime class
 * and copies Selections into Inclusions. A whole SelectionsCollection is mapped entry by entry
 * through the shared MapperHelper. Coming in, the base map constructs the engine subclass named by
 * SelectionType. The volume, file and VSS maps then rebuild Selections from the Inclusions strings
 * through the resolver classes at the end of this file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupJobs;
using AutoMapper;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
  public class BackupSelectionProfile : Profile
  {
    /// <summary>
    /// The maps are registered in the constructor, which is where AutoMapper profiles must declare
    /// them.
    /// </summary>
    public BackupSelectionProfile() { CreateSelectionMap(); }

    private void CreateSelectionMap()
    {
      // These member rules reach the four subclass maps below through IncludeBase, so a change
      // here changes all of them.
      CreateMap<BackupSelectionsBase, BackupSelection>()
        .ForMember<BackupSelectionType>(dest => dest.SelectionType,
          opt => opt.ResolveUsing(src => GetBackupSelectionDtoType(src)))
        .ForMember<IEnumerable<string>>(dest => dest.Inclusions,
          opt => opt.MapFrom(src => src.Selections));

      CreateMap<VolumeSelections, BackupSelection>()
        .IncludeBase<BackupSelectionsBase, BackupSelection>();

      CreateMap<SystemSelections, BackupSelection>()
        .IncludeBase<BackupSelectionsBase, BackupSelection>();

      CreateMap<FileSelections, BackupSelection>()
        .IncludeBase<BackupSelectionsBase, BackupSelection>();

      CreateMap<VssSelections, BackupSelection>()
        .IncludeBase<BackupSelectionsBase, BackupSelection>();

      // Each entry goes through the global MapperHelper rather than this profile's resolution
      // context. Entries that map to null are dropped, so the list can be shorter than
      // GetSelections().
      CreateMap<SelectionsCollection, Models.BackupSelections>()
        .ForMember<IEnumerable<BackupSelection>>(dest => dest.Selections,
          mcfg => mcfg.ResolveUsing(src =>
            src.GetSelections()
              .Select(sel => MapperHelper.Instance.Map<BackupSelection>(sel))
              .Where(sel => (sel != null)).ToList()));

      // Construction follows SelectionType, so one BackupSelection becomes the matching engine
      // subclass. The derived maps below then fill in the type-specific Selections.
      CreateMap<BackupSelection, BackupSelectionsBase>()
        .ConstructUsing(src => CreateBackupSelection(src.SelectionType));

      CreateMap<BackupSelection, VolumeSelections>()
        .IncludeBase<BackupSelection, BackupSelectionsBase>()
        .ForMember<ICollection>(dest => dest.Selections,
          opt => opt.MapFrom<CustomVolumeSelectionsResolver>());

      // System selections have no custom resolver, so only the base rules apply to them.
      CreateMap<BackupSelection, SystemSelections>()
        .IncludeBase<BackupSelection, BackupSelectionsBase>();

      CreateMap<BackupSelection, FileSelections>()
        .IncludeBase<BackupSelection, BackupSelectionsBase>()
        .ForMember<ICollection>(dest => dest.Selections, 
          opt => opt.MapFrom<CustomFileSelectionsResolver>());

      CreateMap<BackupSelection, VssSelections>()
        .IncludeBase<BackupSelection, BackupSelectionsBase>()
        .ForMember<ICollection>(dest => dest.Selections,
          opt => opt.MapFrom<CustomVssSelectionsResolver>());
    }

    /// <summary>
    /// Compares exact runtime types, so a subclass of a listed type is not matched. Like any
    /// unlisted type, it falls back to the Volumes default set at the start.
    /// </summary>
    private BackupSelectionType GetBackupSelectionDtoType(BackupSelectionsBase backupSelections)
    {
      BackupSelectionType selType = BackupSelectionType.Volumes;

      Type backupSelectionsType = (backupSelections).GetType();

      if (backupSelectionsType == typeof (VolumeSelections))
      {
        selType = BackupSelectionType.Volumes;
      }
      else if (backupSelectionsType == typeof (FileSelections))
      {
        selType = BackupSelectionType.FilesAndFolders;
      }
      else if (backupSelectionsType == typeof(VssSelections))
      {
        selType = BackupSelectionType.VSS;
      }
      else if (backupSelectionsType == typeof(SystemSelections))
      {
        selType = BackupSelectionType.System;
      }
      else if (backupSelectionsType == typeof(BackupJobSelections))
      {
        selType = BackupSelectionType.Job;
      }

      return selType;
    }

    private BackupSelectionsBase CreateBackupSelection(BackupSelectionType backupSelectionType)
    {
      BackupSelectionsBase backupSelections = null;
      // Job, and any value without a case here, leaves the result null.
      switch (backupSelectionType)
      {
        case BackupSelectionType.Volumes:
          backupSelections = new VolumeSelections();
          break;

        case BackupSelectionType.FilesAndFolders:
          backupSelections = new FileSelections();
          break;

        case BackupSelectionType.VSS:
          backupSelections = new VssSelections();
          break;

        case BackupSelectionType.System:
          backupSelections = new SystemSelections();
          break;
      }

      return backupSelections;
    }
  }

  /// <summary>
  /// Turns each inclusion string into one VolumeSelection, keeping their order; an empty Inclusions
  /// gives an empty list.
  /// </summary>
  internal class CustomVolumeSelectionsResolver :
    IValueResolver<BackupSelection, VolumeSelections, ICollection>
  {
    public ICollection Resolve(BackupSelection source, VolumeSelections destination,
      ICollection destMember, ResolutionContext context)
    {
      List<VolumeSelection> volumeSelections = new List<VolumeSelection>();
      foreach (string volume in source.Inclusions)
      {
        var vol = new VolumeSelection(volume);
        volumeSelections.Add(vol);
      }
      destMember = volumeSelections;

      return destMember;
    }
  }

  internal class CustomFileSelectionsResolver :
    IValueResolver<BackupSelection, FileSelections, ICollection>
  {
    public ICollection Resolve(BackupSelection source, FileSelections destination,
      ICollection destMember, ResolutionContext context)
    {
      List<FileSelection> fileSelections = new List<FileSelection>();
      foreach (string incl in source.Inclusions)
      {
        PathInfo pathInfo = new PathInfo(incl); 
        // A trailing backslash becomes the third FileSelection argument: C:\Data\ gives true,
        // C:\Data\a.txt gives false, and a null entry gives false.
        bool endsWithSeparator = incl!= null ? (incl.EndsWith(@"\")) : false;
        FileSelection sel = new FileSelection(pathInfo, true, endsWithSeparator);
        fileSelections.Add(sel);
      }
      destMember = fileSelections;

      return destMember;
    }
  }

  /// <summary>
  /// Reads each inclusion as slash-separated parts whose first part must parse as a writer GUID.
  /// Entries that fail to parse are skipped without error.
  /// </summary>
  internal class CustomVssSelectionsResolver :
    IValueResolver<ISelectionInclusions, VssSelections, ICollection>
  {
    public ICollection Resolve(ISelectionInclusions source, VssSelections destination,
      ICollection destMember, ResolutionContext context)
    {
      // Writers and components are gathered in a new VssSelections, not in the destination, and
      // its Selections is what gets returned.
      VssSelections vssSelections = new VssSelections();
      foreach (string component in source.Inclusions)
      {
        string[] components = component.Split('/');
        
        Guid writerId;
        if (components.Length == 0 || !Guid.TryParse(components[0], out writerId))
        {
          continue;
        }

        // For writers, we don't need to go any deeper
        // Just the writer ID
        if (components.Length == 1)
        {
          // A lone GUID selects the whole writer.
          vssSelections.AddWriter(writerId);
          continue;
        }

        // For components
        // We have the writer ID, then the drive, then the rest of the "path"
        if (components.Length > 2)
        {
          // Reached only with three or more parts; an entry with just a writer and a drive adds
          // nothing.
          string driveLetter = components[1];
          string componentLogicalPath = "";
          if (components.Length == 3)
          {
            componentLogicalPath = components[2];
          }
          else if (components.Length > 3)
          {
            // For example, a writer GUID followed by C, Logs and Db splits into four parts, giving
            // drive C and logical path Logs/Db rejoined with slashes.
            componentLogicalPath = String.Join("/", components.Skip(2));
          }

          VssComponentSelection vssCompSel = 
            new VssComponentSelection(writerId, componentLogicalPath, driveLetter);
          vssSelections.AddSelection(vssCompSel);
        }
      }

      destMember = vssSelections.Selections;
      return destMember;
    }
  }
}
