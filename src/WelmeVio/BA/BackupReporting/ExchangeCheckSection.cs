/*
 * Collects the outcome of an Exchange database consistency check and renders it as a report
 * section. File names that passed go into the base class's successful list. Failed files go into
 * its unsuccessful list, paired by index with messages in unsuccessfulMessages, and free-form log
 * text builds up in detailedLog. Callers may raise a warning condition for a failed pre-backup or
 * post-backup check. When the Windows Backup flag is set, both the plain-text and the XML output
 * replace the file lists and the log with a single success indication.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.Generic;

using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications.Exchange;
using static WelmeVio.SupportedApplications.Exchange.ConsistencyChecker;

namespace WelmeVio.BA.BackupReporting
{
	[ClassSetting(ClassSectionType.OpenFiles)]
	[Serializable()]
	[SettingContext("Information that may appear in the report for an NTBackup job, html or plaintext", "MC_tm_rep_plain_openfile.jpg")]
	public class ExchangeCheckSection : GenericListSection
	{
		/// <summary>
		/// Loads localized overrides for the ls strings once, before the type is first used.
		/// </summary>
		static ExchangeCheckSection()
		{
			LocalizedSettings.Load(typeof(ExchangeCheckSection));
        }
		#region Localizable strings
		
		[LocalizedSetting]
		private static string	lsSectionHeader =	"Exchange Database Consistency Check Report";
		
		[LocalizedSetting]
		private static string	lsName =			"Exchange Database Consistency Check";
		
		[LocalizedSetting]
		private static string	lsOpenFilesTableHeading =	"Exchange Database Integrity Check";
		
		[LocalizedSetting]
		private static string	lsOpenFilesTableRow1 =		"Healthy database files:";
		
		[LocalizedSetting]
		private static string	lsOpenFilesTableRow2 =		"Corrupted or damaged database files";
		
		[LocalizedSetting]
		private static string	lsLinkToLogFile =			"View the original log file.";
		
		[LocalizedSetting]
		private static string	lsRowValueNone =			"(none)";
		
		[LocalizedSetting]
		private static string	lsExchangeConsistencyCheckLogFile = 	"Exchange Consistency Check Log File";

		[LocalizedSetting]
		public static string lsWSBExchange_Success = "Windows Backup successfully performed a consistency check when preparing the backup.";
		#endregion Localizable strings
		
		#region Section Specific Settings
		/// <summary>
		/// Runs parallel to the base unsuccessfulList: entry i is the message for failed file i.
		/// Both renderers index the two lists together.
		/// </summary>
		[SettingAttribute()]
		private ArrayList unsuccessfulMessages;
		
		[SettingAttribute()]
		private string detailedLog;

		[SettingAttribute()]
		private bool wsbexchange_Successfully_Used;

		#endregion Section Specific Settings
		
		
		#region Section Specific Properties
		public bool WSBExchange_Successfully_Used
		{
			get { return wsbexchange_Successfully_Used; }
			set { wsbexchange_Successfully_Used = value; }
		}

		#endregion Section Specific Properties
		
		
		#region Constructors
		//	Default constructor required for Serializalization
		public ExchangeCheckSection() : base()
		{
			this.unsuccessfulMessages = new ArrayList();
			this.detailedLog = String.Empty;
		}
		
		// Serialization constructor
		public ExchangeCheckSection(SerializationInfo info, StreamingContext context) : base(info, context)
        {

		}
		#endregion Constructors
		
		#region Other methods
		/// <summary>
		/// Adds to both parallel lists or to neither. A null name or message drops the pair, so the
		/// indexes stay aligned.
		/// </summary>
		public void AddUnsuccessful(string fileName, string message)
		{
			if (fileName != null && message != null)
			{
				this.unsuccessfulList.Add(fileName);
				this.unsuccessfulMessages.Add(message);
			}
		}
		
		/// <summary>
		/// Each call appends the text and a newline, so calls with "a" and then "b" leave a and b
		/// on separate lines, each ending in a newline.
		/// </summary>
		public void AddDetailedLog(string log)
		{
			this.detailedLog = this.detailedLog + log + "\n";
		}

		/// <summary>
		/// Adds a MajorWarning only when at least one file failed, with the class name as the
		/// source. The post-backup variant below differs only in the condition code.
		/// </summary>
		public void SetExchangeConsistencyFailCondition()
		{
			if (unsuccessfulList.Count > 0)
			{
				AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning,
					BackupConditionEnum.EXCHANGE_CONSISTENCY_CHECK_FAIL,
					String.Empty,
					GetType().Name));
			}
		}

		public void SetPostBackupExchangeConsistencyFailCondition()
		{
			if (unsuccessfulList.Count > 0)
			{
				AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning,
					BackupConditionEnum.EXCHANGE_CHECK_FAILED_CONSISTENCH_CHECK,
					String.Empty,
					GetType().Name));
			}
		}

		/// <summary>
		/// Pairs each failed file with its message by position. Files a.edb and b.edb with only one
		/// message, "torn page", yield "a.edb - torn page" and "b.edb", because a missing message
		/// leaves the bare name.
		/// </summary>
		public IEnumerable<string> UnsuccessfulListWithMessage
		{
			get
			{
				int ix = 0;
				foreach(string name in unsuccessfulList)
				{
					yield return unsuccessfulMessages.Count > ix ? $"{name} - {unsuccessfulMessages[ix]}" : name;
					ix++;
				}
			}
		}
		#endregion Other methods


		public override string ShortName
		{
			get { return lsName; }		
		}

		#region ToPlaintext override
		// Plain-Text version
		public override string ToPlainText()
		{
			StringBuilder	sb = new StringBuilder();

			sb.Append(TextMajorHeader(lsSectionHeader, this.Status));
			
			// A successful Windows Backup check replaces all list and log output with one
			// sentence.
			if(this.WSBExchange_Successfully_Used)
			{
				sb.AppendLine(lsWSBExchange_Success);
			}
			else
			{
				// The no-files text appears only when both lists are empty. The detailed log is
				// printed only when at least one file was listed.
				if(this.SuccessfulList.Count == 0 && this.UnsuccessfulList.Count == 0)
				{
					sb.Append(ConsistencyChecker.lsNoFiles);
				}
				else
				{
					if(this.SuccessfulList.Count > 0)
					{
						sb.Append(TextMinorHeader(ConsistencyChecker.lsSuccess));
						foreach (string success in this.SuccessfulList)
						{
							sb.AppendFormat("     {0}\n", success);
						}
					}
		
					if(this.UnsuccessfulList.Count > 0)
					{
						sb.Append(TextMinorHeader(ConsistencyChecker.lsFailure));
						// Reads the message at the same index, relying on the pairing that
						// AddUnsuccessful keeps.
						for (int i = 0; i < this.unsuccessfulList.Count; i++)
						{
							sb.AppendFormat("     {0}\n" +
								"       - {1}\n", this.unsuccessfulList[i], this.unsuccessfulMessages[i]);
						}
					}
				
					if (!String.IsNullOrEmpty(this.detailedLog))
					{
						sb.Append(TextMinorHeader(ConsistencyChecker.lsDetailedLog));
						sb.Append(this.detailedLog);
					}
				}
		    }
			sb.Append(this.TextSmallBreak());
			return sb.ToString();
		}
		public override string ToSmallSummary()
		{
			return "To do";
		}
		#endregion ToPlaintext override

        #region Section Implementations
		protected override void WriteSectionElements(XmlTextWriter writer)
		{
			// The flag is always written, as True or False. The file items and the log follow only
			// when it is false.
			string exchangeUsed = this.WSBExchange_Successfully_Used.ToString();
			WritePropertyElement(writer, "wsbexchange_used", exchangeUsed);
			if(!this.WSBExchange_Successfully_Used)
			{
				foreach (string success in this.SuccessfulList)
				{
					writer.WriteStartElement("listitem");
					writer.WriteAttributeString("successful", "true");
					writer.WriteValue(success);
					writer.WriteEndElement();
				}
				// Each failed file carries its message as an attribute and its file name as the
				// element text.
				for (int i = 0; i < this.unsuccessfulList.Count; i++)
				{
					writer.WriteStartElement("listitem");
					writer.WriteAttributeString("successful", "false");
					writer.WriteAttributeString("message", (String) unsuccessfulMessages[i]);
					writer.WriteValue((String) this.unsuccessfulList[i]);

					writer.WriteEndElement();
				}
				WritePropertyElement(writer, "originallog", 
					HTMLEncode(this.detailedLog, true));
			}			
		}
		#endregion Section Implementations
	}

	
	
}
