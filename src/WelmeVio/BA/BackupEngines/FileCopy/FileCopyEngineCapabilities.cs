using System;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// Capabilities for the File Copy engine.
	/// </summary>
	[Serializable, ClassSetting( ClassSectionType.Computer )]
	public class FileCopyEngineCapabilities : EngineCapabilities {

		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		public FileCopyEngineCapabilities() {
			// Init is also called from OnDeserialization, so a new instance and a deserialized one
			// reach the same state. Anything set up here must not depend on fields that only
			// serialization fills.
			Init();
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo from the serialized stream.</param>
		/// <param name="context">The StreamingContext for the serialized stream.</param>
		public FileCopyEngineCapabilities( System.Runtime.Serialization.SerializationInfo info,
											System.Runtime.Serialization.StreamingContext context )
			: base( info, context ) {
		}
		#endregion Constructors

		/// <summary>
		/// The selection types the engine backs up: those of FileCopySelectionsCollection (files,
		/// exclusions, system state, Exchange, SQL Server and VSS writers).
		/// </summary>
		private void Init() {
			SetupSelections( new SelectionTypeEnum[] {
				SelectionTypeEnum.Files_Local,
				SelectionTypeEnum.Files_Remote,
				SelectionTypeEnum.Files_Exclusion,
				SelectionTypeEnum.System_SystemState,
				SelectionTypeEnum.Exchange_InfoStore,
				SelectionTypeEnum.SQL_Database,
				SelectionTypeEnum.VSS_HyperV,
				SelectionTypeEnum.VSS_Writers_Complete,
				SelectionTypeEnum.VSS_Writers_Granular
			} );
		}

		#region Properties
		/// <summary>
		/// Called on Deserialization callback.
		/// </summary>
		/// <param name="sender">The Deserialization sender.</param>
		public override void OnDeserialization( object sender ) {
			// The base runs first so that Init sees the fields already restored from the stream.
			// Reversing these calls could let the base overwrite what Init sets.
			base.OnDeserialization( sender );
			Init();
		}

		/// <see cref="EngineCapabilities.SupportsOpenFilesOptions" />
		public override bool SupportsOpenFilesOptions {
			get {
				return true;
			}
		}

		/// <see cref="EngineCapabilities.BackupMethods" />
		public override BackupMethod[] BackupMethods {
			get {
				// A new array is built on each read, so a caller that changes the array cannot
				// alter the engine's declared methods.
				return new BackupMethod[] {
					BackupMethod.Full
				};
			}
		}

		/// <see cref="EngineCapabilities.BackupModes" />
		public override BackupMode[] BackupModes {
			get {
				return new BackupMode[] {
					BackupMode.Overwrite
				};
			}
		}

		/// <see cref="EngineCapabilities.DefaultBackupMode" />
		public override BackupMode DefaultBackupMode {
			get {
				// This default must also appear in BackupModes, which lists only Normal. A UI that
				// preselects the default would otherwise offer a mode the engine rejects.
				return BackupMode.Overwrite;
			}
		}

		/// <see cref="EngineCapabilities.DefaultBackupMethod" />
		public override BackupMethod DefaultBackupMethod {
			get {
				return BackupMethod.Full;
			}
		}

		/// <see cref="EngineCapabilities.UI_SupportsEngineOptions" />
		public override bool UI_SupportsEngineOptions {
			get {
				return true; 
			}
		}

		/// <see cref="EngineCapabilities.BackupFileExtension" />
		public override string BackupFileExtension {
			get {
				// An empty extension means the engine writes copied files under their own names
				// and adds no backup file suffix.
				return "";
			}
		}

		/// <see cref="EngineCapabilities.SupportsAdvancedOpenFilesAddon" />
		public override bool SupportsAdvancedOpenFilesAddon {
			get {
				return false;
			}
		}
		#endregion Properties
	}
}
