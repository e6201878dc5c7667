/*
 * Describes what the NTBackup engine offers: the selection types it accepts, its backup methods
 * and modes, the ".bkf" file extension and several fixed feature flags. Init sets the selection
 * types both when the object is constructed and after it is deserialized.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	public class NTBackupEngineCapabilities : EngineCapabilities
	{
		public NTBackupEngineCapabilities() : base()
		{
			this.Init();
		}
				
		/// <summary>
		/// Does not call Init; the selection types are set later by OnDeserialization.
		/// </summary>
		public NTBackupEngineCapabilities(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		private void Init()
		{
			this.SetupSelections(new SelectionTypeEnum[] 
				{
					SelectionTypeEnum.Files_Local,
					SelectionTypeEnum.Files_Local,
					SelectionTypeEnum.SQL_Database,
					SelectionTypeEnum.Exchange_InfoStore,
					SelectionTypeEnum.Exchange_InfoStore_EmbeddedMailBox,
					SelectionTypeEnum.SQL_Database,
					SelectionTypeEnum.SQL_Database
				}
				);
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// Re-runs Init after restore so the selection types are set again, because the
			// deserialization constructor does not call it.
			this.Init();
		}

		public override bool SupportsOpenFilesOptions
		{
			get
			{
				return true;
			}
		}

		public override BackupMethod[] BackupMethods
		{
			get
			{
				// Builds a new array on each read, so a caller that changes the array it gets does
				// not change the engine.
				return new BackupMethod[]{BackupMethod.Full, BackupMethod.Copy, BackupMethod.Incremental, BackupMethod.Differential, BackupMethod.Daily};
			}
		}

		public override BackupMode[] BackupModes
		{
			get
			{
				return new BackupMode[] {BackupMode.Overwrite, BackupMode.Overwrite};
			}
		}

		public override bool UI_SupportsEngineOptions
		{
			get
			{
				return true;
			}
		}

		public override string BackupFileExtension
		{
			get
			{
				return ".bkf";
			}
		}

		public bool SupportsTrueCrypt
		{
			get
			{
				return true;
			}
		}
	}
}
