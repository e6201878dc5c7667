/*
 * Describes what the Lazarus backup engine offers the rest of the program: which source types can
 * be selected, one incremental method, one automatic mode, no open-files options, and intraday
 * scheduling. The list of supported selections is built in Init and handed to the base class's
 * SetupSelections. This happens both when a new instance is constructed and after deserialization,
 * because the serialization constructor does nothing beyond calling the base. Two answers come
 * from configuration flags read through ConfigHelper: whether System State can be selected, and
 * whether volumes are selected implicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Config;
using WelmeVio.Settings;

namespace WelmeVio.Lazarus.LazarusEngine
{
	[Serializable]
	[ClassSetting(ClassSectionType.BackupEngine)]
	public class LazarusEngineCapabilities : EngineCapabilities
	{
		public LazarusEngineCapabilities()
		{
			Init();
		}

		public LazarusEngineCapabilities(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// The deserializing constructor never calls Init, so without this line a loaded
			// instance would not have SetupSelections applied.
			Init();
		}

		private void Init()
		{
			SetupSelections(GetSupportedSelectionTypes());
		}

		private SelectionTypeEnum[] GetSupportedSelectionTypes()
		{
			List<SelectionTypeEnum> supportedTypes = new List<SelectionTypeEnum>();
			supportedTypes.Add(SelectionTypeEnum.Image_Volume);
			supportedTypes.Add(SelectionTypeEnum.Files_Local);
			supportedTypes.Add(SelectionTypeEnum.VSS_Writers_Complete);
			supportedTypes.Add(SelectionTypeEnum.Exchange_InfoStore);
			supportedTypes.Add(SelectionTypeEnum.VSS_Writers_Granular);
			supportedTypes.Add(SelectionTypeEnum.Files_Remote);
			// System State is appended last and only when BackupSystemStateEnabled reads true
			// (true is passed as the last argument), so the array holds six or seven types in the
			// order of these Add calls.
			if (ConfigHelper.GetPropertyAsBool("", "BackupSystemStateEnabled", true))
				supportedTypes.Add(SelectionTypeEnum.System_SystemState);
			return supportedTypes.ToArray();
		}

		public override bool SupportsOpenFilesOptions
		{
			get
			{
				return false;
			}
		}

		//we don't do differential backups, as that makes no sense in the design philosophy of Lazarus
		public override BackupMethod[] BackupMethods => new BackupMethod[] { BackupMethod.Incremental };

		public override BackupMode[] BackupModes => new BackupMode[] { BackupMode.Automatic };

		public override BackupMode DefaultBackupMode
		{
			get
			{
				return BackupMode.Automatic;
			}
		}

		public override BackupMethod DefaultBackupMethod
		{
			get
			{
				return BackupMethod.Incremental;
			}
		}

		public override bool UI_SupportsEngineOptions => true;

		public override string BackupFileExtension
		{
			get
			{
				return "";
			}
		}

		public override bool SupportsAdvancedOpenFilesAddon
		{
			get
			{
			    return false;
			}
		}

	    public override bool SupportsIntraDayScheduling
	    {
	        get
	        {
	            return true;
	        }
	    }

		/// <summary>
		/// Read anew on every get, unlike the selection list, which is fixed when Init runs.
		/// </summary>
		public override bool UsesImplicitVolumesSelection => ConfigHelper.GetPropertyAsBool("", "UseImplicitVolumeSelection", false);
	}
}
