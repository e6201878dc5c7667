/*
 * Base view for fixed-destination backup schemes, showing a server and a backup directory header
 * that derived views fill with pools of media files. Both constructors build the designer controls
 * and apply this type's localized text. The constructor that takes an extension also stores it, so
 * derived views can append it to their pool names.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.Data;
using WelmeVio.Globalization;
using WelmeVio.Settings;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    [SettingContext("Text used in most fixed-destination (like local dir, ftp) schemes", "JS_schd_select_fixed_fixeddest.jpg")]
    public partial class ViewFixedBackupScheme : ViewGenericBackupScheme2
    {
        /// <summary>
        /// These are the default label texts, matched to the designer controls by name and property
        /// when LocalizeControl runs.
        /// </summary>
        [TargetedLocalizedSetting("lblBackupDirectory", "Text")]
        protected static string lsLblBackupDirectoryText = "Backup Directory";

        [TargetedLocalizedSetting("lblServer", "Text")]
        protected static string lsLblServerText = "Server";

        /// <summary>Default constructor.</summary>
        public ViewFixedBackupScheme()
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewFixedBackupScheme));
        }

        public ViewFixedBackupScheme(string backupFileExtension)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewFixedBackupScheme));
            this.backupFileExtension = backupFileExtension;
        }

        /// <summary>
        /// Adds the backup file extension (ie ".vbk") to the names of all the pools.
        /// </summary>
        protected void LabelMediaPoolsWithFileExtension(Control overviewPanel)
        {
            // Only direct children of the panel are scanned, so a pool nested inside another
            // container is not labelled.
            foreach (Control control in overviewPanel.Controls)
            {
                if (control is PoolControl)
                {
                    PoolControl poolControl = (PoolControl) control;

                    var mediaItems = poolControl.MediaItems;
                    for (int x = 0; x < mediaItems.Length; x++)
                    {
                        // With ".vbk", "Tuesday" becomes "Tuesday.vbk", while an item already
                        // ending in ".vbk" or the "." filler stays unchanged, so a second call
                        // adds nothing.
                        if ((!mediaItems[x].EndsWith(backupFileExtension)) && (mediaItems[x] != "."))
                            mediaItems[x] += backupFileExtension;
                    }
                    // Assigning the edited array back hands the new names to the pool control.
                    poolControl.MediaItems = mediaItems;
                }
            }
        }
    }
}
