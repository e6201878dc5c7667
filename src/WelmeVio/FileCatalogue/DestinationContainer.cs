/*
 * Keeps a backup destination and its replaceable variables as a temporal, file-stored settings
 * section, and exposes the variables through the execution dictionary interface. One constructor
 * builds it from a live destination and a variable list, and another loads a previously saved copy
 * from a directory. In both, the destination is registered as a client of an execution dictionary
 * built over this container. SaveToFile writes the section through the settings base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Collections;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Serialization;
using WelmeVio.Serialization.UnRemoting;

namespace WelmeVio.FileCatalogue
{
	[Serializable]
	[ClassSetting( ClassSectionType.Temporal, StoreType.File, "temp", Global: false )]
	public class DestinationContainer : SettingsBase, IExecutionDictionaryProvider
	{
		public DestinationContainer( IBackupDestinationForFileCatalogues destination, List<ReplaceableVariable> variables )
			: base()
		{
			this.destination = (IBackupDestinationForFileCatalogues)UnRemoter.UnRemote( destination );
			this.destination.GoSmall();

			if ( variables == null )
			{
				// A null list becomes an empty array, so GetReplaceableVariables never receives
				// null from this constructor.
				this.variables = new ReplaceableVariable[0];
			}
			else
			{
				this.variables = variables.ToArray();
			}
			new WelmeVio.BA.BackupJobs.ExecutionDictionary( this ).RegisterDictionaryClient( this.destination );
		}

		public DestinationContainer( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		public DestinationContainer( string directoryPath )
		{
			// The saved file named by FileName is copied to the settings store's path, loaded, and
			// then the copy is deleted; any failure is only logged, leaving destination and
			// variables unset.
			try
			{
				Directory.CreateDirectory( Path.GetDirectoryName( FilePath ) );
				File.Copy( Path.Combine( directoryPath, FileName ), FilePath, true );
				LoadSettingsDirectFromFile();
				File.Delete( FilePath );
				new WelmeVio.BA.BackupJobs.ExecutionDictionary( this ).RegisterDictionaryClient( destination );
			}
			catch ( Exception e )
			{
				EventLog.LogError(ErrorLevel.Error, "DestinationContainer", "", "Error loading DestinationContainer", e);
			}
		}

		[Setting]
		private IBackupDestinationForFileCatalogues destination;

		[Setting]
		ReplaceableVariable[] variables;

		[KeySetting]
		private string fileName = "JobDestinationForCatalogue";

		public void SaveToFile()
		{
			SaveSettingsDirectToFile();
		}

		public string FilePath
		{
			get
			{
				// The file the settings store keeps this section in (in the temp folder).
				return GetFileName( GetType(), FieldSetType.Normal, fileName );
			}
		}

		public string FileName
		{
			get
			{
				// With the default key this gives JobDestinationForCatalogue.config.
				return fileName + ".config";
			}
		}

		public IBackupDestinationForFileCatalogues Destination
		{
			get
			{
				return destination;
			}

			set
			{
				destination = value;
			}
		}

		#region IExecutionDictionaryProvider Members

		public event ExecutionDictionaryChangedEventHandler ExecutionDictionaryChanged;

		public ReplaceableVariable[] GetReplaceableVariables()
		{
			// Raises ExecutionDictionaryChanged once per variable, in array order, and then
			// returns the stored array itself.
			new List<ReplaceableVariable>( variables ).ForEach( rv =>
																{
																	if (ExecutionDictionaryChanged != null)
																	{
																		ExecutionDictionaryChanged(this, new ExecutionDictionaryChangedEventArgs(rv));
																	}
																} );
			return variables;
		}

		#endregion
	}
}
