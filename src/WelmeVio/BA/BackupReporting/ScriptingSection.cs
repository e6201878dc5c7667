/*
 * A log section for a script run that adds the script's exit code to the inherited log. Plain text
 * prints the header, the log, then the exit code through a localized format string. The XML form
 * writes the base log element followed by an exitcode element.
 */
using System;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
   [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_script.jpg")]
   public class ScriptingSection : GenericLogSection
   {
      //constructors
      public ScriptingSection()
         : base()
      {
      }
      public ScriptingSection(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
      }

       /// <summary>
       /// Holds 0 until ExitCode is set; as a [Setting] field it sits alongside the section's other
       /// settings.
       /// </summary>
       [Setting]
       private int exitCode;
       public int ExitCode
       {
           get { return this.exitCode; }
           set { this.exitCode = value; }
       }

     #region localized settings
      /// <summary>
      /// The format has one placeholder, {0}, filled with ExitCode in ToPlainText; for example, 3
      /// gives "Exit Code: 3". A localized text with a higher placeholder index would make
      /// AppendFormat throw FormatException.
      /// </summary>
      [LocalizedSetting]
      [LocalizedSettingVerification(1)]
      static string lsExitCodeFormat = "Exit Code: {0}";
      [LocalizedSetting]
      static string lsSectionHeader = "Scripting Log";
      [LocalizedSetting]
      static string lsShortName = "Scripting";

      [LocalizedSetting]
      static string lsScriptingLogHeader = "Scripting Log";
      [LocalizedSetting]
      static string lsScriptingExitText = "Script Exit Code:";
      #endregion

      static ScriptingSection()
      {
          LocalizedSettings.Load(typeof(ScriptingSection));
      }

      public override string ShortName
      {
          get { return ScriptingSection.lsShortName; }
      }

      public override string ToPlainText()
      {
         StringBuilder text = new StringBuilder();
         text.Append(TextMajorHeader(lsSectionHeader, Status));
         text.Append(this.Log);
         text.Append(TextSmallBreak());
         // The exit code follows the log and a break, and another break closes the section.
         text.AppendFormat(lsExitCodeFormat, this.ExitCode);
         text.Append(TextSmallBreak());
         return text.ToString();
      }

      //override base class members
      protected override void WriteSectionElements(XmlTextWriter writer)
      {
         // The base writes the log element first, so exitcode follows it in this section's XML.
         base.WriteSectionElements(writer);
         WritePropertyElement(writer, "exitcode", this.ExitCode.ToString());
      }

      public override string ToSmallSummary()
      {
         return "To do";
      }
   }
}
