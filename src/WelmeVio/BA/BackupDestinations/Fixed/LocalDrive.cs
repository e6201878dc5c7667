/*
 * Defines the local-disk backup destination. It supplies the localized name and descriptions,
 * builds the options control for the wizard and for the destination settings page, and raises a
 * change notification when the destination path is set. It also extends the inherited destination
 * check with a file system check on the chosen path. That extra check runs only when the base
 * check reports no errors and the check mode does not include SkipNTFSCheck.
 */
using System;
using System.IO;
using System.Windows.Forms;

using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.Globalization;
using WelmeVio.Encryption;
using WelmeVio.Help;
using HelpKeys = WelmeVio.BA.Help.Keys;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupDestinations.Fixed
{	
	[ClassSettingAttribute(ClassSectionType.Backup)]
	[Serializable]
	public abstract class LocalDrive : LocalDirectory
	{			
		[LocalizedSetting]
		private static string lsName = "Local disk";
		[LocalizedSetting]
		private static string lsDescriptionLong = "Hard drive connected locally";
		[LocalizedSetting]
		private static string lsDescriptionShort = "Local disk";
		
		public LocalDrive(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{			
		}

        public LocalDrive(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

		static LocalDrive()
		{
			// Loads the localized strings once, before any UI property returns them.
			LocalizedSettings.Load(typeof(LocalDrive));
		}

		public override string UI_Name 
		{
			get { return lsName; }
		}

		public override string UI_DescriptionLong
		{
			get { return lsDescriptionLong; }
		}

		public override string UI_DescriptionShort
		{
			get
			{
				return lsDescriptionShort;
			}
		}

		protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
		{
            return new LocalDriveOptionsControl(this, options.ConnectionTesterInfo);
		}

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
            LocalDriveOptionsControl optionsControl = new LocalDriveOptionsControl(this, options.ConnectionTesterInfo);
            // The settings page gets the same options control as the wizard, wrapped with the help
            // entry for local system protection.
            return new ExpandableSettingControl[]{ optionsControl.ToExpandableControl(HelpFactory.GetHelpDictionary().Get(HelpKeys.Manage.Destination.localSystemProtection)) };
		}

		public override string DestinationPath
		{
			get { return path; }
			set { 
				path = value;
				// Raised after the field changes, so listeners read the new value.
				FirePropertyChanged(this.GetMemberName(o => o.DestinationPath));
			}
		}

        [Serializable]
        protected class CActions : LocalDirectory.CActions
        {
            /// <summary>
            /// A typed reference kept so DestinationCheck can read DestinationPath.
            /// </summary>
            private LocalDrive dest;
            public CActions(LocalDrive dest)
                : base(dest)
            {
                this.dest = dest;
            }

            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                {
                    throw new ArgumentNullException("checkArgs");
                }

                DestinationCheckSection result = base.DestinationCheck(checkArgs);

                var baseStatus = result.Status;

                // Relies on BackupReportStatus being ordered by severity. Errors or worse are
                // returned without the extra check.
                if (baseStatus >= BackupReportStatus.Errors)
                {
                    return result;
                }

                // A bit test, so any mode that includes the SkipNTFSCheck flag, even combined with
                // other flags, skips the file system check.
                bool scheduledOnly = ((int)checkArgs.CheckMode & (int)DestinationCheckMode.SkipNTFSCheck) > 0;

                if (scheduledOnly)
                {
                    return result;
                }

                try
                {
                    return Helper_DestinationFileSystemCheck(dest.DestinationPath, result);
                }
                catch (DirectoryNotFoundException)
                {
                    // A missing destination folder is not reported by this step; the base result
                    // stands unchanged.
                    return result;
                }
            }
        }

    }

}
