using WelmeVio.Settings;

using System;
using System.Collections;
using System.Runtime.Serialization;

using WelmeVio.Functional;
using WelmeVio.Collections;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// Locally persisted settings for the Filecopy engine.
	/// </summary>
	[Serializable, ClassSetting( ClassSectionType.User )]
	internal class FileCopySettings : SettingsBase {
		[ObsoleteSetting]  private Hashtable lastSuccessful;
		[Setting] private SerializableDictionary< string, string > newLastSuccessful;

		[NonSetting] private static FileCopySettings instance;

		/// <summary>
		/// A SerializationException during load is swallowed, so a damaged store yields the
		/// settings that LoadSettings leaves in place rather than an error.
		/// </summary>
		private FileCopySettings() {
			try { 
				LoadSettings();
			} catch (SerializationException) {
			}
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo from the serialized stream.</param>
		/// <param name="context">The StreamingContext from the serialized stream.</param>
		public FileCopySettings( SerializationInfo info, StreamingContext context )
			: base( info, context ) {
		}
	
		/// <summary>
		/// Add the last successful full backup time to the internal list of last successful backup times.
		/// </summary>
		/// <param name="jobKey">The job key for the currently run job.</param>
		/// <param name="directory">The target directory for the currently run job.</param>
		public void AddLastSuccessful( string jobKey, string directory ) {
			try {
				// The indexer overwrites, so each job keeps only its most recent successful target
				// directory.
				newLastSuccessful[ jobKey ] = directory;
				SaveSettings();
			} catch ( OutOfMemoryException ) {
			}
		}

		public Maybe< string > LookupLastSuccessful( string jobKey ) {
			if( newLastSuccessful.ContainsKey(jobKey)) {
				return Maybe< string >.Just( newLastSuccessful[ jobKey ] );
			} else {
				return Maybe< string >.Nothing;
			}
		}


		/// <summary>
		/// Gets the only instance of the FileCopySettings object.
		/// </summary>
		public static FileCopySettings GetInstance() {
			// This lazy creation is not locked. Two threads calling it at the same time could each
			// build an instance.
			if ( instance == null ) {
				instance = new FileCopySettings();
			}

			return instance;
		}

		/// <summary>
		/// Loads settings for this instance.; and upgrades the old settings 
		/// to use a specific object - a dictioary instead of a hashtable.
		/// </summary>
		public void LoadSettings() {
			try {
				// Any load failure is ignored here, so the migration step below still runs and
				// always leaves newLastSuccessful set.
				base.LoadSettings();
			} catch {  }

			// A store written by the older format holds only the Hashtable. Its entries are copied
			// into the dictionary, the old field is cleared, and the result is saved, so the
			// conversion happens once.
			if( newLastSuccessful == null ) { //Convert the old properties into the new ones if they exist.
				newLastSuccessful = new SerializableDictionary<string,string>( lastSuccessful );
				lastSuccessful = null;
				SaveSettings();
			}
		}
	}
}
