/*
 * Describes what the engine supports: full backups only, automatic mode only, no backup file
 * extension and no open-files add-on. The supported selection types are applied through Init after
 * deserialization, once the base class has restored its own state.
 */
using WelmeVio.Settings;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Software;

using System;
using WelmeVio.BA.BackupEngines.Controls;
namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
	[ClassSetting(ClassSectionType.SERIALIZABLE)]
	[Serializable]
	public class CryptoSafeGuardEngineCapabilities : EngineCapabilities
	{
		#region Construction

		public CryptoSafeGuardEngineCapabilities() { }

		public CryptoSafeGuardEngineCapabilities(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Field initializers also run for the deserialization constructor, so this array is
		/// already set when OnDeserialization calls Init.
		/// </summary>
		private readonly SelectionTypeEnum[] supportedSelectionTypes = new SelectionTypeEnum[]
																		   {
																			   SelectionTypeEnum.Files_Local,
																			   SelectionTypeEnum.Image_Volume,
																			   SelectionTypeEnum.System_SystemState,
																			   SelectionTypeEnum.VSS_Writers_Complete
																		   };


		/// <summary>
		/// Override to deal with serialization errors
		/// </summary>
		/// <param name="sender"></param>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			Init();
		}

		private void Init()
		{
			SetupSelections(supportedSelectionTypes);
		}

		#endregion Construction
		#region IEngineCapabilities Members

		/// <summary>
		/// Each getter builds a new array on every call, so a caller can change the result without
		/// affecting the capability.
		/// </summary>
		public override BackupMethod[] BackupMethods
		{
			get
			{
				return new[] {BackupMethod.Full};
			}
		}

		public override BackupMode[] BackupModes
		{
			get
			{
				return new[] {BackupMode.Automatic};
			}
		}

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
		#endregion IEngineCapabilities Members
	}
}
