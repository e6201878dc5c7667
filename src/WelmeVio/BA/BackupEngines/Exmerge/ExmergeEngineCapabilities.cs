/*
 * Describes what the Exmerge engine supports: only Exchange mailbox selections, only full backups
 * in overwrite mode, written as .pst files, with an engine options UI.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.Exmerge
{
	/// <summary>
	/// Capabilities for the Exmerge engine
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Software)]
	public class ExmergeEngineCapabilities : EngineCapabilities
	{
		public ExmergeEngineCapabilities() : base()
		{
			// Applied both here and after deserialization, so each instance is set up with exactly
			// the mailbox selection type.
			base.SetupSelections(new SelectionTypeEnum[] { SelectionTypeEnum.Exchange_Mailbox });
		}

		public ExmergeEngineCapabilities(SerializationInfo info, StreamingContext context) : base(info, context)
		{}

		#region Selections setup
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization (sender);
			// Runs after the base has restored its state, so the mailbox selection setup is
			// applied again on top of whatever was deserialized.
			base.SetupSelections(new SelectionTypeEnum[] { SelectionTypeEnum.Exchange_Mailbox });
		}
		#endregion

		#region Profile features
		public override FileExclusionSelections SystemFileExclusions
		{
			get
			{
				// Always throws, so callers must first check that file exclusions are supported,
				// as the message states.
				throw new Exception("This engine does not support file exclusions. You should have tested this by calling the Supports(SelectionTypeEnum.FilesExclusion) method first!");
			}
		}

		public override BackupSchemes.BackupMethod DefaultBackupMethod
		{
			get
			{
				// Each default equals the single entry in BackupMethods or BackupModes, so the
				// default is always one of the allowed choices.
				return BackupMethod.Full;
			}
		}

		public override BackupSchemes.BackupMode DefaultBackupMode
		{
			get
			{
				return BackupMode.Overwrite;
			}
		}
		#endregion

		public override BackupSchemes.BackupMethod[] BackupMethods
		{
			get
			{
				return new BackupSchemes.BackupMethod[] { BackupMethod.Full };
			}
		}

		public override BackupSchemes.BackupMode[] BackupModes
		{
			get
			{
				return new BackupSchemes.BackupMode[] { BackupMode.Overwrite };
			}
		}

		public override string BackupFileExtension
		{
			get
			{
				return ".pst";
			}
		}

		public override bool UI_SupportsEngineOptions
		{
			get { return true; }
		}
	}
}
