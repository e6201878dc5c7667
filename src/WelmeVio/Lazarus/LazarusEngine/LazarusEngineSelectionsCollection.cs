/*
 * Keeps the Lazarus engine's volume, file, system and VSS selections in one collection and keeps
 * the volume and file views in step. A new instance starts with volume, system and VSS selections
 * but no file selections. File selections are derived from the volumes after loading or before
 * saving whenever they are missing. Once file selections exist, SynchSelections goes the other way
 * and rebuilds the volume list from the volume roots of the included file paths. After loading, a
 * missing system selection is replaced by a new empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using ITraverserSelection = WelmeVio.Traverser.BackupSelections.ITraverserSelection;

namespace WelmeVio.Lazarus.LazarusEngine
{
	[Serializable]
	[ClassSetting(ClassSectionType.BackupEngine)]
	public class LazarusEngineSelectionsCollection : SelectionsCollection, IFileAndVolumeSelectionsCollection
	{
		public LazarusEngineSelectionsCollection()
			: base(new BackupSelectionsBase[] { new VolumeSelections(), new SystemSelections(), new VssSelections() })
		{
		}

		public LazarusEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// A loaded collection without file selections gets them built from its volumes here.
			if(!HasSelection<FileSelections>())
				SynchVolumeSelectionsToFileSelections();
			if (SystemSelections == null)
				SystemSelections = new SystemSelections();
		}
        protected override void BeforeSerialization()
        {
            base.BeforeSerialization();
            // Volume and file selections are synchronised before saving, so the two match on
            // disk.
            this.SynchSelections();
        }

		public void SynchSelections()
		{
			// Once file selections exist they are the source, so changes made only to
			// VolumeSelections are replaced at the next sync.
			if (!HasSelection<FileSelections>())
				SynchVolumeSelectionsToFileSelections();
			else
				SynchFileSelectionsToVolumeSelections();
		}

		public VolumeSelections VolumeSelections
		{
			get
			{
				return (VolumeSelections)GetSelection<VolumeSelections>();
			}
		}

		public FileSelections FileSelections
		{
			get
			{
				return (FileSelections)GetSelection<FileSelections>();
			}

			set
			{
				SetSelection(value);
			}
		}

		public void SynchVolumeSelectionsToFileSelections()
		{
			FileSelections fileSelections = new FileSelections();
			// One file selection per volume, taken from AsFileSelection; the new set replaces any
			// existing file selections as a whole.
			foreach (VolumeSelection volumeSelection in VolumeSelections.Selections)
			{
				fileSelections.AddSelection(volumeSelection.AsFileSelection);
			}

			FileSelections = fileSelections;
		}

		public void SynchFileSelectionsToVolumeSelections()
		{
			List<WelmeVio.Traverser.Path> volumes = new List<WelmeVio.Traverser.Path>();
			foreach (ITraverserSelection selection in FileSelections)
			{
				FileSelection fileSelection = (FileSelection)selection;
				// Only include entries count, so an exclude never adds a volume; two includes on
				// one volume plus an exclude on another yield a single volume selection.
				if (fileSelection.IsInclude)
				{
					WelmeVio.Traverser.Path path = WelmeVio.Traverser.Path.FromString(fileSelection.Path).VolumeRoot;
					if (!volumes.Contains(path))
						volumes.Add(path);
				}
			}

			VolumeSelections volumeSelections = new VolumeSelections();
			foreach (WelmeVio.Traverser.Path path in volumes)
			{
				volumeSelections.AddVolumeSelection(new VolumeSelection(path.LogicalPath));
			}

			// Replaces the volume selections as a whole, so a volume with no included file path
			// under it is dropped.
			SetSelection(volumeSelections);
		}

		public SystemSelections SystemSelections
		{
			get
			{
				return (SystemSelections) GetSelection<SystemSelections>();
			}

			set
			{
				SetSelection(value);
			}
		}

		public VssSelections VssSelections
		{
			get
			{
				return (VssSelections) GetSelection<VssSelections>();
			}

			set
			{
				SetSelection(value);
			}
		}
	}
}
