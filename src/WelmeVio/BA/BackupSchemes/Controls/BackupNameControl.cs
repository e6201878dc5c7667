/*
 * A settings control for editing the backup name pattern of one backup frequency of a scheme:
 * daily, weekly, monthly, quarterly or yearly. Init stores the scheme and its engine's backup file
 * extension, then fills the combo box with presets for that frequency. Bracketed words in the
 * presets are localized and the extension is appended. LoadMe copies the stored name into the box,
 * and SaveMe writes it back and rebuilds the scheme's default schedule. Each edit marks the
 * control changed and restarts a one-second timer, whose tick shows a preview with variables
 * replaced. Init must run first, since LoadMe, SaveMe and ValidateMe rely on the scheme and
 * extension fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Collections;
using WelmeVio.Data;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Help;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public class BackupNameControl : SettingContainer
    {
        #region Variables

        /// <summary>
        /// Default button caption; the attribute ties it to the Text of the control named
        /// btnInsertVariable, which LocalizeControl updates in the constructor.
        /// </summary>
        [TargetedLocalizedSetting("btnInsertVariable", "Text")]
        static private string lsBtnInsertVariableText = "&Insert variable...";

        /// <summary>
        /// Preview format: {0} is the name with variables replaced, {1} the extension when the name
        /// lacks it; the attribute argument 2 equals the placeholder count.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerificationAttribute(2)]
        static private string lsLblExample = "e.g. {0}{1}";

        /// <summary>
        /// Validation message shown by ValidateMe; {0} receives the required extension.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerificationAttribute(1)]
        static private string vsExtension = "The backup name must end with {0}";

        /// <summary>
        /// Set only by Init; LoadMe and SaveMe cast it to the scheme interfaces they need.
        /// </summary>
        private BackupScheme scheme;
        /// <summary>
        /// Taken from the engine capabilities; appended to presets, required as the name's suffix,
        /// and used to place inserted variables before it.
        /// </summary>
        private string backupFileExtension;

        /// <summary>
        /// Preset patterns per frequency: %NAME% tokens are variables shown in the preview, and
        /// bracketed words are swapped for localized words by TranslateAndFormatWordsInPreset.
        /// </summary>
        static private string[] Presets_Daily = new string[] {
            "%FILE_DATE%",
            "%WEEKDAYLONG%",
            "%WEEKDAYLONG% %WEEK%"
        };

        static private string[] Presets_Weekly = new string[] {
            "[WEEK] %WEEK%",
            "[WEEK] %ISOWEEK%",
            "%FILE_DATE%",
            "%WEEKDAYLONG%",
            "%WEEKDAYLONG% %WEEK%"
        };

        static private string[] Presets_Monthly = new string[] {
            "%MONTHNAME%",
            "%FILE_DATE%",
            "%MONTHNAME% %WEEKDAYLONG% %WEEK%",
            "%MONTH% [WEEK] %WEEK%",
            "[WEEK] %ISOWEEK%",
            "%MONTHNAME% %DAY%",
            "%MONTH% %DAY%",
            "[MONTH] %MONTH%"
        };

        static private string[] Presets_Quarterly = new string[] {
            "[QUARTER] %QUARTER%",
            "%FILE_DATE%",
            "[QUARTER] %QUARTER% %MONTH% %WEEKDAYLONG% %WEEK%",
            "[WEEK] %ISOWEEK%",
            "[QUARTER] %QUARTER% %MONTHNAME%",
            "[QUARTER] %QUARTER% %MONTH%",
            "%YEAR%-%MONTH%",
            "%YEAR% [QUARTER] %QUARTER%"
        };

        static private string[] Presets_Yearly = new string[] {
            "%YEAR%",
            "%FILE_DATE%",
            "%YEAR%-%MONTH% %WEEKDAYLONG% %WEEK%",
            "%YEAR%-%MONTH% [WEEK] %WEEK%",
            "[WEEK] %ISOWEEK%",
            "%YEAR% [WEEK] %ISOWEEK%",
            "%YEAR% %MONTHNAME%",
            "%YEAR% [MONTH] %MONTH%"
        };

        private Label lblExample;
        private WelmeVio.Windows.Forms.Components.CortexButton btnInsertVariable;
        private ComboBox cbBackupName;
        private Timer timerUpdateExample;
        /// <summary>
        /// Chooses which scheme property LoadMe and SaveMe use; only the two-argument Init assigns
        /// it.
        /// </summary>
        private CustomDailyScheme.BackupType backupType;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructors

        /// <summary>
        /// The designer code leaves the control disabled until Init enables it.
        /// </summary>
        public BackupNameControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the child controls exist when localized text is
            // applied to them.
            LocalizedSettings.LocalizeControl(this, typeof(BackupNameControl));
        }

        public BackupNameControl(CustomDailyScheme scheme, CustomDailyScheme.BackupType backpuType) : this()
        {
            this.Init(scheme, backpuType);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Always loads the daily presets and leaves backupType untouched, so LoadMe and SaveMe use
        /// whatever value that field already holds.
        /// </summary>
        public void Init(BackupScheme scheme)
        {
            this.Enabled = true;

            this.scheme = scheme;
            this.backupFileExtension = scheme.EngineCapabilities.BackupFileExtension;

            // AddRange appends, so a second Init call adds the presets again after the existing
            // items.
            this.cbBackupName.Items.AddRange(TranslateAndFormatWordsInPreset(Presets_Daily));

            // Selecting the first preset gives a default name and raises SelectedIndexChanged,
            // which sets HasChanged and restarts the preview timer.
            if (this.cbBackupName.Items.Count > 0)
                this.cbBackupName.SelectedIndex = 0;
        }
        
        public void Init(CustomDailyScheme scheme, CustomDailyScheme.BackupType backupType)
        {
            this.Enabled = true;
            this.backupType = backupType;
            this.scheme = scheme;
            this.backupFileExtension = scheme.EngineCapabilities.BackupFileExtension;
            
            // Daily, and any type not listed below, keeps the daily presets.
            string[] presets = Presets_Daily;
            switch (this.backupType)
            {
                case CustomDailyScheme.BackupType.Weekly:
                    presets = Presets_Weekly;
                    break;
                case CustomDailyScheme.BackupType.Monthly:
                    presets = Presets_Monthly;
                    break;
                case CustomDailyScheme.BackupType.Quarterly:
                    presets = Presets_Quarterly;
                    break;
                case CustomDailyScheme.BackupType.Yearly:
                    presets = Presets_Yearly;
                    break;
            }

            this.cbBackupName.Items.AddRange(TranslateAndFormatWordsInPreset(presets));

            if (this.cbBackupName.Items.Count > 0)
                this.cbBackupName.SelectedIndex = 0;
        }

        /// <summary>
        /// Daily reads the file-based or directory-based name; if the scheme implements both, the
        /// directory wins because it is read second. Other frequencies read the matching property
        /// of INamedBackupCustomScheme.
        /// </summary>
        public override void LoadMe()
        {
            string backupName= String.Empty;
            if (this.backupType == CustomDailyScheme.BackupType.Daily)
            {
                IFileBasedScheme fileBasedScheme = this.scheme as IFileBasedScheme;
                if (fileBasedScheme != null)
                    backupName = fileBasedScheme.BackupFilename;

                IDirectoryBasedScheme dirBasedScheme = this.scheme as IDirectoryBasedScheme;
                if (dirBasedScheme != null)
                    backupName = dirBasedScheme.BackupDirectory;
            }
            else
            {
                INamedBackupCustomScheme scheme = this.scheme as INamedBackupCustomScheme;
                if (scheme != null)
                {
                    switch (this.backupType)
                    {
                        case CustomDailyScheme.BackupType.Weekly:
                            backupName = scheme.WeeklyBackupName;
                            break;
                        case CustomDailyScheme.BackupType.Monthly:
                            backupName = scheme.MonthlyBackupName;
                            break;
                        case CustomDailyScheme.BackupType.Quarterly:
                            backupName = scheme.QuarterlyBackupName;
                            break;
                        case CustomDailyScheme.BackupType.Yearly:
                            backupName = scheme.YearlyBackupName;
                            break;
                    }
                }
            }

            // A blank stored name keeps the preset that Init selected.
            if (!String.IsNullOrWhiteSpace(backupName))
                this.cbBackupName.Text = backupName;

            base.LoadMe();
        }

        /// <summary>
        /// Mirrors LoadMe, so a scheme implementing both daily interfaces receives the same text as
        /// file name and directory.
        /// </summary>
        public override void SaveMe()
        {
            if (this.backupType == CustomDailyScheme.BackupType.Daily)
            {
                IFileBasedScheme fileBasedScheme = this.scheme as IFileBasedScheme;
                if (fileBasedScheme != null)
                    fileBasedScheme.BackupFilename = this.cbBackupName.Text;

                IDirectoryBasedScheme dirBasedScheme = this.scheme as IDirectoryBasedScheme;
                if (dirBasedScheme != null)
                    dirBasedScheme.BackupDirectory = this.cbBackupName.Text;
            }
            else
            {
                INamedBackupCustomScheme scheme = this.scheme as INamedBackupCustomScheme;
                if (scheme != null)
                {
                    switch (this.backupType)
                    {
                        case CustomDailyScheme.BackupType.Weekly:
                            scheme.WeeklyBackupName = this.cbBackupName.Text;
                            break;
                        case CustomDailyScheme.BackupType.Monthly:
                            scheme.MonthlyBackupName = this.cbBackupName.Text;
                            break;
                        case CustomDailyScheme.BackupType.Quarterly:
                            scheme.QuarterlyBackupName = this.cbBackupName.Text;
                            break;
                        case CustomDailyScheme.BackupType.Yearly:
                            scheme.YearlyBackupName = this.cbBackupName.Text;
                            break;
                    }
                }
            }
            // Read before base.SaveMe runs, so the schedule rebuild below uses the change state as
            // it was before saving.
            bool hasSettingsChanged = this.HasChanged;
            base.SaveMe();
            if (this.scheme != null)
            {
                // CreateDefaultSchedule receives true when the control had no changes and false
                // when it did.
                CustomDailyScheme customDailyScheme = this.scheme as CustomDailyScheme;
                // Rebuild the schedule with new backups
                if (customDailyScheme != null)
                {
                    // If backup name was saved, then we should also save the schedule to ensure sets are generated
                    customDailyScheme.CreateDefaultSchedule(!hasSettingsChanged);
                }
                else
                {
                    // Schemes other than CustomDailyScheme rebuild their schedule with no
                    // argument.
                    this.scheme.CreateDefaultSchedule();
                }
            }
        }

        /// <summary>
        /// Case-insensitive suffix check: with extension ".bak", "Backup.BAK" passes and "Backup"
        /// fails. The result is false if the list holds any error, including errors added earlier
        /// by other validators sharing it.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            if (!this.cbBackupName.Text.ToLower().EndsWith(this.backupFileExtension.ToLower()))
                errorStringList.Add(string.Format(vsExtension, this.backupFileExtension));

            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && errorStringList.Count == 0;
        }

        /// <summary>
        /// If DateTimeWords.Week returns "Week" and the extension is ".zip", "[WEEK] %WEEK%"
        /// becomes "Week %WEEK%.zip". A blank extension is not appended, and %…% tokens are left in
        /// place.
        /// </summary>
        private string[] TranslateAndFormatWordsInPreset(string[] preset)
        {
            List<string> result = new List<string>();

            foreach (string variable in preset)
            {
                string presetName = variable
                    .Replace("[WEEK]", DateTimeWords.Week)
                    .Replace("[MONTH]", DateTimeWords.Month)
                    .Replace("[QUARTER]", DateTimeWords.Quarter);

                if (!String.IsNullOrWhiteSpace(this.backupFileExtension))
                    presetName += this.backupFileExtension;

                result.Add(presetName);
            }
            return result.ToArray();
        }

        /// <summary>
        /// A blank name clears the preview. Each %VAR% found is replaced with the sample value from
        /// GetPreBackupVariablesForUI, and unknown tokens stay literal. For "Daily %WEEK%" with
        /// extension ".bak" and a %WEEK% value of 12, the label reads "e.g. Daily 12.bak".
        /// </summary>
        private void UpdateExample()
        {
            string example = this.cbBackupName.Text;
            if (String.IsNullOrWhiteSpace(example))
            {
                this.lblExample.Text = String.Empty;
                return;
            }

            ReplaceableVariable[] variables =
                BackupJobs.BAExecutionDictionary.GetPreBackupVariablesForUI(true, true, true, true);

            foreach (ReplaceableVariable variable in variables)
            {
                // The lookup and Replace are case-sensitive, so "%week%" does not match a variable
                // named WEEK.
                string toReplace = String.Format("%{0}%", variable.Variable);
                // If this variable is used use its value in the filename
                if (example.IndexOf(toReplace) >= 0)
                    example = example.Replace(toReplace, variable.Value);
            }

            // if Backup file doesnt end with required extension add it (in case we have some variables at the end of file name after period)
            bool fileNameEndsWithAnyExt = example.EndsWith(this.backupFileExtension, StringComparison.CurrentCultureIgnoreCase);

            // The extension is added only to the preview, never to the combo box text, when the
            // replaced name does not already end with it.
            this.lblExample.Text = String.Format(lsLblExample, example, (fileNameEndsWithAnyExt ? "" : this.backupFileExtension));
        }
        #endregion

        #region Event handlers and their helpers
        /// <summary>
        /// Stopping and restarting the timer pushes the preview back, so it updates one second
        /// after the last edit rather than after every keystroke.
        /// </summary>
        private void OnBackupNameChanged()
        {
            this.HasChanged = true;
            this.timerUpdateExample.Stop();
            this.timerUpdateExample.Start();
        }
        #endregion

        

        #region InitializeComponents
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer starts enabled, so a preview is computed one second after creation even
        /// without edits.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblExample = new System.Windows.Forms.Label();
            this.btnInsertVariable = new WelmeVio.Windows.Forms.Components.CortexButton();
            this.cbBackupName = new System.Windows.Forms.ComboBox();
            this.timerUpdateExample = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblExample
            // 
            this.lblExample.AutoSize = true;
            this.lblExample.ForeColor = System.Drawing.Color.DimGray;
            this.lblExample.Location = new System.Drawing.Point(0, 24);
            this.lblExample.Name = "lblExample";
            this.lblExample.Size = new System.Drawing.Size(0, 13);
            this.lblExample.TabIndex = 4;
            // 
            // btnInsertVariable
            // 
            this.btnInsertVariable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInsertVariable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.btnInsertVariable.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnInsertVariable.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.btnInsertVariable.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInsertVariable.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInsertVariable.Location = new System.Drawing.Point(267, -1);
            this.btnInsertVariable.Name = "btnInsertVariable";
            this.btnInsertVariable.Size = new System.Drawing.Size(126, 23);
            this.btnInsertVariable.TabIndex = 3;
            this.btnInsertVariable.Text = "&Insert variable...";
            this.btnInsertVariable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnInsertVariable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnInsertVariable.UseVisualStyleBackColor = true;
            this.btnInsertVariable.Click += new System.EventHandler(this.btnInsertVariable_Click);
            // 
            // cbBackupName
            // 
            this.cbBackupName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbBackupName.FormattingEnabled = true;
            this.cbBackupName.Location = new System.Drawing.Point(0, 0);
            this.cbBackupName.Name = "cbBackupName";
            this.cbBackupName.Size = new System.Drawing.Size(261, 21);
            this.cbBackupName.TabIndex = 5;
            this.cbBackupName.SelectedIndexChanged += new System.EventHandler(this.cbBackupName_TextChanged);
            this.cbBackupName.TextUpdate += new System.EventHandler(this.cbBackupName_TextChanged);
            // 
            // timerUpdateExample
            // 
            this.timerUpdateExample.Enabled = true;
            this.timerUpdateExample.Interval = 1000;
            this.timerUpdateExample.Tick += new System.EventHandler(this.timerUpdateExample_Tick);
            // 
            // BackupNameControl
            // 
            this.Controls.Add(this.cbBackupName);
            this.Controls.Add(this.btnInsertVariable);
            this.Controls.Add(this.lblExample);
            this.Enabled = false;
            this.Name = "BackupNameControl";
            this.Size = new System.Drawing.Size(394, 42);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Inserts the chosen variable at the end of the name, or just before the extension when
        /// the name already ends with it. For example, "Backup.bak" with ".bak" and a returned
        /// "%WEEK%" gives "Backup%WEEK%.bak".
        /// </summary>
        private void btnInsertVariable_Click(object sender, EventArgs e)
        {
            using (InsertVariableForm ifw = new InsertVariableForm(true, false, true, true))
            {
                if (ifw.ShowDialog() == DialogResult.OK)
                {
                    string example = this.cbBackupName.Text;
                    int index = example.Length > 0 ? example.Length : 0;

                    // If Backup file already ends in required extension insert variable before the extension
                    bool fileNameEndsWithAnyExt = !String.IsNullOrWhiteSpace(this.backupFileExtension) &&
                                                example.EndsWith(this.backupFileExtension, StringComparison.CurrentCultureIgnoreCase);
           
                    if (fileNameEndsWithAnyExt)
                        index -= this.backupFileExtension.Length;                                               

                    // Setting Text in code does not raise TextUpdate, which fires only on user
                    // edits, so the change handling is called explicitly.
                    this.cbBackupName.Text = example.Insert(index, ifw.Variable);

                    this.OnBackupNameChanged();
                }
            }
        }

        /// <summary>
        /// Wired to both SelectedIndexChanged and TextUpdate, so picking a preset and typing both
        /// mark the control changed.
        /// </summary>
        private void cbBackupName_TextChanged(object sender, EventArgs e)
        {
            this.OnBackupNameChanged();
        }

        private void timerUpdateExample_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each restart produce a single tick and one preview refresh.
            this.timerUpdateExample.Stop();
            this.UpdateExample();
        }
    }
}
