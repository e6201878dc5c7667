/*
 * Holds the batch scripts that run before and after a backup job, and runs them through the
 * inherited Script helpers. Script text is trimmed when set and passed through RequestTranslate
 * when read, but execution uses the raw stored fields. The pre-backup script yields one
 * ScriptingSection, or null when blank. The post-backup step picks the success or failure script,
 * runs it first and then the always script, returning one section per non-blank script.
 */
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupJobs
{
    #region ScriptPreBackup

    /// <summary>
    /// Container for script data
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BinarySerialized)]
    public class ScriptPreBackup : Script
    {

        /// <summary>
        /// {0} takes the job key, so job key "J1" gives the batch file name "PreBackup-J1.bat".
        /// </summary>
        private const string STR_PreBackup0bat = "PreBackup-{0}.bat";
        [LocalizedSetting]
        public static string lsErrorRunningPrescript = "Error running prescript";


        /// <summary>
        /// Passed to ExecuteScript as the error level for this script.
        /// </summary>
        [Setting] private ScriptErrorLevelType scriptErrorLevel;

        [Setting] private string script = string.Empty;

        /// <summary>
        /// Only this constructor sets the MinorWarning default; the serialization constructor
        /// leaves the fields to the base class.
        /// </summary>
        public ScriptPreBackup(string jobKey)
        {
            this.jobKey = jobKey;
            scriptErrorLevel = ScriptErrorLevelType.MinorWarning;
        }

        // serialization ctor
        public ScriptPreBackup(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Runs once before the type is first used, so the load happens before Execute reads
        /// lsErrorRunningPrescript.
        /// </summary>
        static ScriptPreBackup()
        {
            LocalizedSettings.Load(typeof(ScriptPreBackup));
        }

        public ScriptErrorLevelType ScriptErrorLevel
        {
            get { return scriptErrorLevel; }
            set { scriptErrorLevel = value; }
        }

        public string Script
        {
            // Callers see the translated text, while Execute runs the untranslated field, so the
            // two can differ.
            get { return RequestTranslate(script); }
            set { script = TrimScript(value); }
        }

        /// <summary>
        /// Tests the translated text through Script, whereas Execute tests the raw field with
        /// IsBlank.
        /// </summary>
        public bool ScriptPopulated => this.Script != null && this.Script.Trim().Length > 0;

        public ScriptingSection Execute()
        {
            // A blank script produces null rather than a section, so callers must allow for null.
            if (IsBlank(script)) return null;
            return ExecuteScript(script, string.Format(STR_PreBackup0bat, jobKey), ScriptErrorLevel, LogCategory.ErrorRunningPrescript, lsErrorRunningPrescript);
        }

    }

    #endregion

    #region ScriptPostBackup

    /// <summary>
    /// Container for script data
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BinarySerialized)]
    public class ScriptPostBackup : Script
    {

        /// <summary>
        /// The "a" file holds the success or failure script and the "b" file the always script; job
        /// "J1" gives PostBackup-J1a.bat and PostBackup-J1b.bat.
        /// </summary>
        private const string STR_PostBackup0abat = "PostBackup-{0}a.bat";
        private const string STR_PostBackup0bbat = "PostBackup-{0}b.bat";

        [LocalizedSetting]
        public static string lsErrorRunningPostscript = "Error running postscript";

        /// <summary>
        /// These have no initializer, unlike the pre-backup script, so they start null in a new
        /// instance.
        /// </summary>
        [Setting] private string scriptAlways;
        [Setting] private string scriptSuccessOnly;
        [Setting] private string scriptFailureOnly;
        [Setting] private ScriptErrorLevelType scriptAlwaysErrorLevel;
        [Setting] private ScriptErrorLevelType scriptFailureOnlyErrorLevel;
        [Setting] private ScriptErrorLevelType scriptSuccessOnlyErrorLevel;

        public ScriptPostBackup(string jobKey)
        {
            this.jobKey = jobKey;
            scriptAlwaysErrorLevel = ScriptErrorLevelType.MinorWarning;
            scriptFailureOnlyErrorLevel = ScriptErrorLevelType.MinorWarning;
            scriptSuccessOnlyErrorLevel = ScriptErrorLevelType.MinorWarning;
        }

        // serialization ctor
        public ScriptPostBackup(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static ScriptPostBackup()
        {
            LocalizedSettings.Load(typeof(ScriptPostBackup));
        }

        public ScriptErrorLevelType ScriptAlwaysErrorLevel
        {
            get { return scriptAlwaysErrorLevel; }
            set { scriptAlwaysErrorLevel = value; }
        }

        public ScriptErrorLevelType ScriptSuccessOnlyErrorLevel
        {
            get { return scriptSuccessOnlyErrorLevel; }
            set { scriptSuccessOnlyErrorLevel = value; }
        }

        public ScriptErrorLevelType ScriptFailureOnlyErrorLevel
        {
            get { return scriptFailureOnlyErrorLevel; }
            set { scriptFailureOnlyErrorLevel = value; }
        }

        public string ScriptAlways
        {
            get { return RequestTranslate(scriptAlways); }
            set { scriptAlways = TrimScript(value); }
        }

        public string ScriptSuccessOnly
        {
            get { return RequestTranslate(scriptSuccessOnly); }
            set { scriptSuccessOnly = TrimScript(value); }
        }

        public string ScriptFailureOnly
        {
            get { return RequestTranslate(scriptFailureOnly); }
            set { scriptFailureOnly = TrimScript(value); }
        }

        public bool ScriptPopulated
        {
            get
            {
                // Any one non-blank script is enough to make the result true.
                if (ScriptAlways != null && ScriptAlways.Trim().Length > 0) return true;
                if (ScriptFailureOnly != null && ScriptFailureOnly.Trim().Length > 0) return true;
                if (ScriptSuccessOnly != null && ScriptSuccessOnly.Trim().Length > 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Picks one conditional script by outcome and always considers scriptAlways. For example,
        /// with success true and both the success and always scripts set, the result is [success
        /// section, always section], and the failure script is ignored.
        /// </summary>
        public ScriptingSection[] Execute(bool success)
        {
            // setup dependent vars
			string script = (success ? scriptSuccessOnly : scriptFailureOnly );
            ScriptErrorLevelType errorLevel = (success ? scriptSuccessOnlyErrorLevel : scriptFailureOnlyErrorLevel );

            ArrayList results = new ArrayList();
            if (!IsBlank(script))
            {
                ScriptingSection ss = ExecuteScript(script, string.Format(STR_PostBackup0abat, jobKey), errorLevel, LogCategory.ErrorRunningPostscript, lsErrorRunningPostscript );
                results.Add( ss );
            }
            if (!IsBlank(scriptAlways))
            {
                ScriptingSection ss = ExecuteScript(scriptAlways, string.Format(STR_PostBackup0bbat, jobKey), scriptAlwaysErrorLevel, LogCategory.ErrorRunningPostscript, lsErrorRunningPostscript );
                results.Add( ss );
            }
            // When both scripts are blank this returns an empty array, not null, unlike the
            // pre-backup Execute.
            return (ScriptingSection[])results.ToArray( typeof(ScriptingSection) );
        }
    }

    #endregion

    #region BackupCatalog

    /// <summary>
    /// Has no fields, so serialization stores no data for it.
    /// </summary>
    [Serializable]
    public class BackupCatalog
    {

        public BackupCatalog()
        {

        }
    }

    #endregion
}
