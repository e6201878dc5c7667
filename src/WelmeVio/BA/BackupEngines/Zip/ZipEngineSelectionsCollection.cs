/*
 * Holds a zip job's selection sets for files, file exclusions, system state and VSS, each kept as
 * one entry in the base list mySelections. Each typed property finds its entry by exact runtime
 * type. If there is none, it creates an empty one and adds it, so merely reading a property can
 * grow the list. After deserialization, a missing system-state set is rebuilt from the VSS set's
 * SystemStateSelected flag.
 */
#region Using Directives

using System;

using System.Runtime.Serialization;

using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

#endregion

namespace WelmeVio.BA.BackupEngines.Zip
{
	/// <summary>
	/// contains the Selections for a Zip job
	/// </summary>
  [Serializable]
  [ClassSetting(ClassSectionType.BackupSet)]
  public class ZipEngineSelectionsCollection : SelectionsCollection, IFileSelectionsCollection, ISystemSelectionsCollection,
    IFileExclusionsSelectionsCollection, IVssSelectionsCollection
	{
    public ZipEngineSelectionsCollection()
      : base(new BackupSelectionsBase[] {new FileSelections(), new FileExclusionSelections(), new SystemSelections(), new VssSelections()})
    {
    }

    public ZipEngineSelectionsCollection(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }

    public override void OnDeserialization(object sender)
    {
      // Stored data without a system-state set gets one here. Reading VssSelections to copy the
      // flag also adds an empty VSS set if that one is missing too.
      if (!HasSelection<SystemSelections>())
      {
        SystemSelections = new SystemSelections();
        SystemSelections.SystemState = VssSelections.SystemStateSelected;
      }
    }

    public FileSelections FileSelections
    {
      get { return (FileSelections)GetSelectionByType(typeof(FileSelections)); }
      set { SetSelection(value); }
    }

    public FileExclusionSelections FileExclusionSelections
    {
      get { return (FileExclusionSelections)GetSelectionByType(typeof(FileExclusionSelections)); }
      set { SetSelection(value); }
    }

    public VssSelections VssSelections
    {
      get { return (VssSelections)GetSelectionByType(typeof(VssSelections)); }
      set { SetSelection(value); }
    }

    public SystemSelections SystemSelections
    {
      get { return (SystemSelections)GetSelectionByType(typeof(SystemSelections)); }
      set { SetSelection(value); }
    }

    private BackupSelectionsBase GetSelectionByType(Type t)
    {
      foreach (BackupSelectionsBase bsb in mySelections)
      {
        // The comparison is by exact type, so an instance of a subclass does not match, and a
        // further entry of type t would be added.
        if (bsb.GetType() == t)
          return bsb;
      }

      // it does not contains this selection, add it.
      BackupSelectionsBase returnValue = Activator.CreateInstance(t) as BackupSelectionsBase;
      AddSelections(returnValue);
      return returnValue;
    }
	}
}
