/*
 * Keeps the engine's backup selections as volume, system and VSS selections, plus file selections
 * when IsKamino is set, and keeps volume and file selections in step. Before saving, whichever
 * side exists drives the other: with no file selections they are built from the volumes, otherwise
 * the volumes are rebuilt from the file includes. After loading, outside IsKamino, missing file
 * selections are rebuilt from the volumes, and a missing system selection is replaced by an empty
 * one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using WelmeVio.Software;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
	[ClassSetting(ClassSectionType.SERIALIZABLE)]
	[Serializable]
	public class CryptoSafeGuardEngineSelectionsCollection : SelectionsCollection, IFileAndVolumeSelectionsCollection, ISystemSelectionsCollection, IVssSelectionsCollection
	{
		public CryptoSafeGuardEngineSelectionsCollection() : base(GetBaseSelections())
		{
		}

		public CryptoSafeGuardEngineSelectionsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// Under IsKamino no synchronisation runs after loading.
			if (!Software.Software.Instance.IsKamino)
			{
				if (!HasSelection<FileSelections>())
				{
					SynchVolumeSelectionsToFileSelections();
				}
			}

			// Ensures SystemSelections is never null once loading has finished.
			if (SystemSelections == null)
			{
				SystemSelections = new SystemSelections();
			}
		}

		protected override void BeforeSerialization()
		{
			base.BeforeSerialization();
			// Volume and file selections are synchronised before saving so both stay
			// consistent on disk.
			SynchSelections();
		}

		private static BackupSelectionsBase[] GetBaseSelections()
		{
			List<BackupSelectionsBase> baseSelections = new List<BackupSelectionsBase>();
			baseSelections.Add(new VolumeSelections());
			baseSelections.Add(new SystemSelections());
			if (Software.Software.Instance.IsKamino)
			{
				baseSelections.Add(new FileSelections());
			}
			baseSelections.Add(new VssSelections());

			return baseSelections.ToArray();
		}

		private void SynchSelections()
		{
			if (!HasSelection<FileSelections>())
			{
				SynchVolumeSelectionsToFileSelections();
			}
			else
			{
				SynchFileSelectionsToVolumeSelections();
			}
		}

		public VolumeSelections VolumeSelections
		{
			get
			{
				return GetSelection<VolumeSelections>();
			}
		}

		public FileSelections FileSelections
		{
			get
			{
				return GetSelection<FileSelections>();
			}
			set
			{
				SetSelection(value);
			}
		}

		/// <summary>
		/// Replaces the file selections wholesale: any existing file selection is discarded, and
		/// one file selection per volume selection takes its place.
		/// </summary>
		public void SynchVolumeSelectionsToFileSelections()
		{
			FileSelections fileSelections = new FileSelections();
			foreach (VolumeSelection volSelection in VolumeSelections.Selections)
			{
				fileSelections.AddSelection(volSelection.AsFileSelection);
			}

			FileSelections = fileSelections;
		}

		/// <summary>
		/// Exclusions are ignored. Each distinct volume root among the include selections becomes
		/// one volume selection, so three includes spread over two roots give two, and the old
		/// volume selections are replaced.
		/// </summary>
		public void SynchFileSelectionsToVolumeSelections()
		{
			/* Find the volume roots of the inclusion selections */
			List<Path> volumeRoots = new List<Path>();

			foreach (FileSelection fileSelection in FileSelections)
			{
				if (fileSelection.IsInclude)
				{
					Path volumeRoot = Path.FromString(fileSelection.Path).VolumeRoot;
					if (!volumeRoots.Contains(volumeRoot))
					{
						volumeRoots.Add(volumeRoot);
					}
				}
			}

			VolumeSelections newVolumes = new VolumeSelections();

			foreach (Path volumeRoot in volumeRoots)
			{
				newVolumes.AddVolumeSelection(new VolumeSelection(volumeRoot.LogicalPath));
			}

			SetSelection(newVolumes);
		}

		public SystemSelections SystemSelections
		{
			get
			{
				return GetSelection<SystemSelections>();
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
				return GetSelection<VssSelections>();
			}
			set
			{
				SetSelection(value);
			}
		}
	}
}
