/*
 * Tells the backup framework what the rsync engine supports: only full backups in overwrite mode,
 * with open-files options and an engine options page but without the advanced open-files add-on.
 */
using System;

using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	[ClassSettingAttribute( ClassSectionType.ClassInstance )]
	[Serializable]
	public class RsyncEngineCapabilities : EngineCapabilities
	{
		public RsyncEngineCapabilities() { }

		public RsyncEngineCapabilities( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) { }

		/// <summary>
		/// After the base class has restored its state, the supportedSelectionTypes field is handed
		/// to SetupSelections so the selection setup is rebuilt on the deserialized object.
		/// </summary>
		public override void OnDeserialization( Object sender )
		{
			base.OnDeserialization( sender );

			SetupSelections( supportedSelectionTypes );
		}

		public override bool SupportsOpenFilesOptions { get { return true; } }
		public override BackupMethod[] BackupMethods { get { return new BackupMethod[] { BackupMethod.Full }; } }
		public override BackupMode[] BackupModes { get { return new BackupMode[] { BackupMode.Overwrite }; } }
		public override BackupMode DefaultBackupMode { get { return BackupMode.Overwrite; } }
		public override BackupMethod DefaultBackupMethod { get { return BackupMethod.Full; } }
		public override bool UI_SupportsEngineOptions { get { return true; } }
		public override string BackupFileExtension { get { return ""; } }
		public override bool SupportsAdvancedOpenFilesAddon { get { return false; } }


		#region member variables

		private SelectionTypeEnum[] supportedSelectionTypes;

		#endregion member variables
	}
}
