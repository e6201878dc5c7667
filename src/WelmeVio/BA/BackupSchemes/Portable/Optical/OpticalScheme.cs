using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using WelmeVio.Scheduling;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;


namespace WelmeVio.BA.BackupSchemes.Portable.Optical
{
	/// <summary>
	/// Base class for optical drive schemes. Creates the optical discs that schedule instances
	/// are linked to, and names backup files by date by default
	/// </summary>
	[Serializable]
	[Settings.ClassSetting( Settings.ClassSectionType.ApplicationAndUserSettings )]
	abstract public class OpticalScheme : DailyBackupScheme, IFileBasedScheme
	{
		
		#region fields
		#region properties
		#region settings
		/// <summary>Filename used for backups</summary>
		[Settings.Setting]
		protected string backupFilename;
		#endregion settings
		#endregion properties
		#endregion fields

		#region constructors
		/// <summary>New Scheme</summary>
		public OpticalScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
			// The default name is the date pattern plus the engine's file extension, so each run
			// gets a date-based file.
			backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
		}

		/// <summary>Xml serialize/deserialize</summary>
		public OpticalScheme(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context){}
		#endregion constructors

		#region methods
		#region convertors
		protected OpticalDisc CreateOpticalDisc(bool isRewritable, string label, bool append)
		{
			OpticalDisc dest =  new OpticalDisc(label);
			// Caching is turned off because the disc may be full or swapped between runs.
			dest.SetCache(null); // not cached because disc might be full
			// A single flag drives all four properties: rewritable means onsite and not an
			// archive; write-once means offsite and an archive.
			dest.IsArchive = !isRewritable;
			dest.IsWriteOnce = !isRewritable;
			dest.IsOnsite = isRewritable;
			dest.IsOffsite = !isRewritable;
			// The label is also set after construction, so Label matches the argument that was
			// passed in.
			dest.Label = label;
			return dest;
		}
		#endregion convertors
		#region general methods
		public string BackupFilename
		{
			// The getter returns the translated form through RequestTranslate, while the setter
			// stores the raw value as given.
			get{return this.RequestTranslate(backupFilename);}
			set{backupFilename=value;}
		}

		public bool AllowFileNaming{get{return true;} }
		#endregion general methods
		#endregion methods
	}
}
