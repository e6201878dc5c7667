/*
 * Shows the opening page of the SQL restore wizard: a message step with a heading, body lines and
 * a footer. The constructor builds the designer layout, applies this type's localized settings
 * over it, and then sets the step graphic to the SQL result image. The MainTextLines settings are
 * indexed 0, 2, 4 and 6, which match the non-empty entries of the array built in
 * InitializeComponent; the odd slots 1, 3 and 5 are blank spacer lines.
 */
using System.Windows.Forms;

using WelmeVio.Windows.Forms.Wizard;
using WelmeVio.Settings;
using WelmeVio.Globalization;

using SQLRestore.Images;

namespace SQLRestore
{
    [SettingContext("The welcome step of the SQL restore wizard", "SQLrw_start.jpg")]
    public class SQLStep0Welcome : WizardMessageStep
    {
        [TargetedLocalizedSetting(0, new string[] { "FooterTextLines" })]
        protected static string lsFooterTextLines_0 = "Click Next to continue";
        [TargetedLocalizedSetting(0, new string[] { "MainTextLines" })]
        protected static string lsMainTextLines_0 = "This process will allow you to:";
        [TargetedLocalizedSetting(2, new string[] { "MainTextLines" })]
        protected static string lsMainTextLines_2 = "- Restore MSSQL databases from full backups";
        [TargetedLocalizedSetting(4, new string[] { "MainTextLines" })]
        protected static string lsMainTextLines_4 = "- Restore MSSQL databases from a combination of full and tlog backups";
        [TargetedLocalizedSetting(6, new string[] { "MainTextLines" })]
        protected static string lsMainTextLines_6 = "- Restore all MSSQL databases for a particular MSSQL Server from full backups";

        [TargetedLocalizedSetting(new string[] { "Heading" })]
        protected static string lsHeading = "Welcome to SQL restore";
        [TargetedLocalizedSetting(new string[] { "StepName" })]
        protected static string lsStepName = "Welcome";

        private System.ComponentModel.IContainer components;

        public SQLStep0Welcome()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the designer texts and properties exist before
            // this type's localized settings are applied to the control.
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(SQLStep0Welcome));
            
            // Set last, after layout and localization, using the same SQL result image that the
            // result step type ResultType.SQL selects.
            GraphicImage = ResultImages.GetImage(ResultType.SQL);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Container-held components are disposed only on an explicit Dispose (disposing is
            // true), not from a finalizer; base.Dispose runs in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SQLStep1Welcome
            // 
            this.FooterTextLines = new string[] {
        "Click Next to continue"};
            this.Heading = "Welcome to SQL restore";
            this.MainTextLines = new string[] {
        "This process will allow you to:",
        "",
        "- Restore MSSQL databases from full backups",
        "",
        "- Restore MSSQL databases from a combination of full and tlog backups",
        "",
        "- Restore all MSSQL databases for a particular MSSQL Server from full backups"};
            this.Name = "SQLStep1Welcome";
            this.Size = new System.Drawing.Size(500, 342);
            this.StepName = "Welcome";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
