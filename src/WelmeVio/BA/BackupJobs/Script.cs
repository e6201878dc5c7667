/*
 * Serves as a serializable base for backup-job scripts. It writes a script's text to a file in the
 * preferences temp folder, after passing it through the TranslateRequested handlers, then runs
 * that file as a hidden process and captures its standard output and exit code. The ExecuteScript
 * overload that takes an error level wraps the lower-level one and builds a ScriptingSection for
 * the backup report. A non-zero exit adds a SCRIPTING_FAIL condition whose severity comes from
 * GetSeverityOfError, and a thrown exception is logged and attached instead. IsBlank and
 * TrimScript normalise script text.
 */
using System;
using System.IO;
using System.Text;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Settings;
using WelmeVio.Preferences;
using WelmeVio.Collections;
using WelmeVio.Logging;
using WelmeVio.ServiceProcess;
using IDesign.Helpers;

namespace WelmeVio.BA.BackupJobs {

	/// <summary>
	/// Scripting
	/// </summary>
	[Serializable()]
	[ClassSetting(ClassSectionType.OwnSection)]
	public abstract class Script : SettingsBase, IExecutionDictionaryConsumer, ILoggable {

		/// <summary>
		/// Stored as a setting; stays null until assigned through JobKey.
		/// </summary>
		[Setting]
		protected string jobKey = null;

		/// <summary>
		/// Deserialization constructor; all state is restored by the base class.
		/// </summary>
		public Script(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		public Script() {}

		public string JobKey {
			get {
				return this.jobKey;
			}
			set {
				this.jobKey = value;
			}
		}

		/// <summary>
		/// Only the Error level aborts; MinorWarning, MajorWarning and Ignore all return false.
		/// </summary>
		public static bool IsAbortOnError(ScriptErrorLevelType errorLevelType) {
			return errorLevelType == ScriptErrorLevelType.Error;
		}

		/// <summary>
		/// Error maps to Critical; any level not listed, such as Ignore, falls through to
		/// Information.
		/// </summary>
		public static BackupConditionSeverity GetSeverityOfError(ScriptErrorLevelType scriptErrorLevelType) {
			switch(scriptErrorLevelType) {
				case ScriptErrorLevelType.MinorWarning:
					return BackupConditionSeverity.MinorWarning;
				case ScriptErrorLevelType.MajorWarning:
					return BackupConditionSeverity.MajorWarning;
				case ScriptErrorLevelType.Error:
					return BackupConditionSeverity.Critical;
			}
			return BackupConditionSeverity.Information;
		}

		/// <summary>
		/// Null, or text made only of line breaks and whitespace such as "\r\n  \n", counts as
		/// blank.
		/// </summary>
		protected bool IsBlank(string script) {
			return (script == null) || ((script.Replace("\n", string.Empty).Replace("\r", string.Empty).Trim().Length == 0));
		}

		/// <summary>
		/// Never returns null: blank input yields an empty string, other input loses leading and
		/// trailing whitespace.
		/// </summary>
		protected string TrimScript(string script) {
			if((script == null) || this.IsBlank(script)) {
				script = string.Empty;
			}
			script = script.Trim();

			return script;
		}

		/// <summary>
		/// Returns true only when the exit code is 0. FileMode.Create overwrites any earlier file
		/// of the same name in the temp folder.
		/// </summary>
		protected bool ExecuteScript(string script, string filename, out int exitCode, out string stdout) {
			exitCode = 0;
			stdout = string.Empty;
			
			string BA_TEMP_DIR = BasicPreferences.GetInstance().TempPath;
			string SCRIPT_PATH = Path.Combine(BA_TEMP_DIR, filename);
			FileStream fileStrem = new FileStream(SCRIPT_PATH, FileMode.Create);
			StreamWriter wStream = new StreamWriter(fileStrem, System.Text.Encoding.Default);
			// The translated text, not the raw script, is what gets written and run.
			wStream.Write(this.RequestTranslate(script, new string[] {}));
			wStream.Close();
			fileStrem.Close();

			System.Diagnostics.Process execProcess = new System.Diagnostics.Process();
			execProcess.StartInfo.FileName = SCRIPT_PATH;
			execProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(SCRIPT_PATH);
			execProcess.StartInfo.RedirectStandardError = true;
			execProcess.StartInfo.RedirectStandardOutput = true;
			execProcess.StartInfo.UseShellExecute = false;
			execProcess.StartInfo.StandardErrorEncoding = Encoding.Default;
			// With the Windows-1252 default code page and a de-DE UI culture, stdout is decoded as
			// code page 437; stderr keeps the default encoding in every case.
			if((Encoding.Default.CodePage == Encoding.GetEncoding(1252).CodePage) && (System.Globalization.CultureInfo.CurrentUICulture.Name == "de-DE")) {
				execProcess.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(437);
			} else {
				execProcess.StartInfo.StandardOutputEncoding = Encoding.Default;
			}
			execProcess.StartInfo.CreateNoWindow = true;
			execProcess.Start();

			TextReader tReader = ConsoleOutputStream.Read(execProcess);
			execProcess.WaitForExit();

			// Output is read to the end only after the process has exited.
			stdout = tReader.ReadToEnd();

			exitCode = execProcess.ExitCode;
			return (exitCode == 0);
		}

		/// <summary>
		/// Status starts as Success and is not changed here; failures show up only as conditions or
		/// exceptions on the section.
		/// </summary>
		protected ScriptingSection ExecuteScript(string scriptToExecute, string scriptFilename, ScriptErrorLevelType scriptErrorLevelType, string exceptionCategory, string exceptionTitle) {
			int returnValue = 0;
			string stdo = string.Empty;

			bool success;
			ScriptingSection scriptingSection = new ScriptingSection();
			scriptingSection.Status = BackupReportStatus.Success;
			try {
				success = this.ExecuteScript(scriptToExecute, scriptFilename, out returnValue, out stdo);
				// An Ignore failure adds no condition, yet its exit code and output are
				// still recorded.
				if(!(success) && (scriptErrorLevelType != ScriptErrorLevelType.Ignore)) {
					BackupConditionSeverity severity = Script.GetSeverityOfError(scriptErrorLevelType);
					scriptingSection.AddCondition(new BackupCondition(severity, BackupConditionEnum.SCRIPTING_FAIL, null, null));
				}
				scriptingSection.ExitCode = returnValue;
				scriptingSection.Log = stdo;
			} catch(Exception ex) {
				// An exception, for example when writing the file or starting the process, is
				// logged and attached even at Ignore level, where it gets Information severity.
				this.LogError(ErrorLevel.Error, exceptionCategory, exceptionTitle, ex);
				BackupConditionSeverity severity = Script.GetSeverityOfError(scriptErrorLevelType);
				scriptingSection.AddException(BackupConditionEnum.SCRIPTING_FAIL, severity, ex);
			}
			return scriptingSection;
		}

		#region translation

		/// <summary>
		/// Excluded from serialization so handlers are not saved with the script.
		/// </summary>
		[field: NonSerialized]
		public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

		/// <summary>
		/// Returns whatever TranslatedText holds after the handlers have run.
		/// </summary>
		protected string RequestTranslate(string textToTranslate, params string[] ignoreKeys) {
			ExecutionDictionaryTranslateRequestedEventArgs args = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
			EventsHelper.UnsafeFire(this.TranslateRequested, this, args);
			return args.TranslatedText;
		}

		#endregion

		#region ILoggable-Member
		ILogCategory ILoggable.LogCategory {
			get {
				return this.LogCategory;
			}
		}

		public JobsLC LogCategory {
			get {
				return Script.thisLogCategory;
			}
		}

		/// <summary>
		/// Each access creates a new JobsLC instance.
		/// </summary>
		private static JobsLC thisLogCategory {
			get {
				return new JobsLC();
			}
		}
		#endregion
	}
}
