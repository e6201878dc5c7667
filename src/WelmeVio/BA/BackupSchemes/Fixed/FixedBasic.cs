/*
 * Adds a stored backup filename to the generic basic scheme and reports that the file cannot be
 * named by the user. The filename field starts as a placeholder constant and is read back through
 * RequestTranslate. Destinations get no setting controls, and the view control is built from the
 * engine's backup file extension.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed
{
	using System;
	using System.Windows.Forms;

	using System.Runtime.Serialization;	

	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.BA.BackupSchemes.Fixed.Controls;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Windows.Forms.Components;
	using WelmeVio.Scheduling;


	[Serializable][ClassSetting( ClassSectionType.STATIC  )]
	public abstract class FixedBasic : GenericBasic, IFileBasedScheme
	{
		#region Settings Variables

		[Setting]
		protected string backupFilename;

		#endregion

		

		public FixedBasic( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			// The placeholder remains until something assigns BackupFilename; deserialized
			// instances get their value from the settings data instead.
			backupFilename = STR_THISSHOULDNOTBEUSED;
		}

		public FixedBasic( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{
			return new ExpandableSettingControl[ 0 ];
		}
		
		public override Control UI_GetViewControl()
		{
			return new ViewFixedBasic( engineCapabilities.BackupFileExtension );
		}

		#region IFileBasedScheme

		public string BackupFilename
		{
			// Translation happens on every read, so the stored field keeps its untranslated text.
			get { return RequestTranslate( backupFilename ); }
			set	{ backupFilename = value; }
		}

		public bool AllowFileNaming
		{
			get { return false; }
		}

		#endregion

	}
}
