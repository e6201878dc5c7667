using System;
using System.Runtime.Serialization;
using System.Xml;


namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	///   Represents a condition encountered during backup operation.
	/// </summary>
	[Serializable]
	[WelmeVio.Settings.ClassSetting( WelmeVio.Settings.ClassSectionType.Reporting )]
	[WelmeVio.Settings.SettingContext( "Simplified display formats for backup conditions", "" )]
	public class BackupCondition : WelmeVio.BA.Notifications.Notification
	{
		#region Fields

		/// <summary>
		/// Takes five arguments: {0} localized severity, {1} code, {2} description, {3} additional
		/// info, {4} URL, in that order for every To* method.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting]
		[WelmeVio.Globalization.LocalizedSettingVerification( 5, new string[] { } )]
		private static string lsPlainTextFormat = "[{0} {1}] {2}\n  - Additional information: {3}\n  - Troubleshooting link: {4}\n";

		[WelmeVio.Globalization.LocalizedSetting]
		[WelmeVio.Globalization.LocalizedSettingVerification( 5, new string[] { } )]
		private static string lsHTMLFormat = "[{0} {1}] {2}<br/>  - Additional information: {3}<br/>  - <a href=\"{4}\">Troubleshooting link</a><br/>";

		/// <summary>
		/// Uses only {0} and {2}; the same five arguments are still passed, so the unused ones are
		/// ignored by string.Format.
		/// </summary>
		[WelmeVio.Globalization.LocalizedSetting]
		[WelmeVio.Globalization.LocalizedSettingVerification( new string[] { "{0}", "{2}" } )]
		private static string lsSmallSummaryFormat = "{0}: {2}\n";

		/// <summary>
		///   The severity of this condition.
		/// </summary>
		[WelmeVio.Settings.Setting()]
		private BackupConditionSeverity severity;

		/// <summary>
		///   One of the enum condition codes.
		/// </summary>
		[WelmeVio.Settings.Setting()]
		private BackupConditionEnum code;

		/// <summary>
		///   The description installed into this condition.
		/// </summary>
		[WelmeVio.Settings.Setting()]
		private string description;

		/// <summary>
		///   An optional set of additional information (e.g. a database backup path)
		/// </summary>
		[WelmeVio.Settings.Setting()]
		private string additionalInfo;

		[WelmeVio.Settings.Setting()]
		private string url;

		/// <summary>
		///   The source where the condition occurred. Can be calling method, service code or anything else.
		/// </summary>
		[WelmeVio.Settings.Setting()]
		private string source;

		[WelmeVio.Settings.Setting()]
		private string relatedLogMessage;

		[WelmeVio.Settings.Setting()]
		private bool forceShow;

		[WelmeVio.Settings.Setting()]
		private bool showInSummarySection;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		///   Creates a condition.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalInfo,
		string source
		)
		: this( severity, code, additionalInfo, source, false )
		{
		}


		/// <summary>
		///   Creates a condition.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalInfo,
		string source,
		bool forceShow
		)
		: this( severity, code, additionalInfo, source, null, forceShow, true, null )
		{
		}

		/// <summary>
		///   Creates a condition.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalDescription = null
		)
		: this( severity, code, "", "", null, false, true, additionalDescription )
		{
		}

		/// <summary>
		///   Creates a condition.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalInfo,
		string source,
		string relatedLogMessage
		)
		: this( severity, code, additionalInfo, source, relatedLogMessage, false )
		{
		}

		/// <summary>
		/// Never forces showing; summary placement is taken from the caller.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalInfo,
		string source,
		string relatedLogMessage,
		bool showInSummarySection
		)
		: this( severity, code, additionalInfo, source, relatedLogMessage, false, showInSummarySection, null )
		{
		}

		/// <summary>
		/// Full constructor that every other one chains to. Null additionalDescription adds
		/// nothing; the description and URL are looked up from the code.
		/// </summary>
		public BackupCondition(
		BackupConditionSeverity severity,
		BackupConditionEnum code,
		string additionalInfo,
		string source,
		string relatedLogMessage,
		bool forceShow,
		bool showInSummarySection,
		string additionalDescription
		)
		{
			this.severity = severity;
			this.code = code;
			// Sanitized on entry so the value can go into the XML report; the AdditionalInfo
			// setter keeps the same rule.
			this.additionalInfo = WelmeVio.Text.StringHelper.SanitizeForXml( additionalInfo );
			this.source = source;
			// Must run after additionalInfo is sanitized, because the description is built from
			// the sanitized value.
			description = BackupConditionData.GetDescription( code, this.additionalInfo );
			
			// The extra description is appended only when a base description exists; with an empty
			// lookup result it is dropped.
			if ( !string.IsNullOrEmpty( additionalDescription ) && !string.IsNullOrEmpty( description ) )
			{
				description += " " + additionalDescription;
			}
			url = BackupConditionData.GetURL( code );
			this.relatedLogMessage = relatedLogMessage;
			this.forceShow = forceShow;
			this.showInSummarySection = showInSummarySection;
		}

		/// <summary>
		/// The base restores every field that GetObjectData wrote, this class's own among them.
		/// </summary>
		public BackupCondition(
	SerializationInfo info,
	StreamingContext context
	)
	: base(info,context)
		{
		}

		static BackupCondition()
		{
			// Loads the localized values of the three format strings above before any instance
			// formats itself; rendering depends on them being in place.
			WelmeVio.Globalization.LocalizedSettings.Load( typeof( BackupCondition ) );
		}
		#endregion


		/// <summary>
		/// Asks to force showing the message.
		/// </summary>
		public bool ForceShow
		{
			get
			{ return forceShow; }
		}

		/// <summary>
		/// Asks that the condition be displayed in the Conditions block on the top of the report.
		/// </summary>
		public bool ShowInSummarySection
		{
			get { return showInSummarySection; }
		}

		/// <summary>
		/// <see cref="BackupConditionSeverity"/> with which this condition has been created
		/// </summary>
		public BackupConditionSeverity Severity
		{
			get
			{ return severity; }
		}

		/// <summary>
		/// <see cref="BackupConditionEnum"/> with whih this condition has been created
		/// </summary>
		public BackupConditionEnum Code
		{
			get
			{ return code; }
		}

		/// <summary>
		///   Get a description, buit into this condition.
		/// </summary>
		public string Description
		{
			get
			{ return description; }
		}

		/// <summary>
		///   As given on creation in the <see cref="AdditionalInfo"/> parameter.
		/// </summary>
		public string AdditionalInfo
		{
			get
			{ return additionalInfo; }
			set
			{ additionalInfo = WelmeVio.Text.StringHelper.SanitizeForXml( value ); }
		}

		/// <summary>
		///   An optional source parameter specified on creation. Can be class or function name or anything, used to detect the source where this condition occurred.
		/// </summary>
		public string Source
		{
			get
			{ return source; }
		}

		/// <summary>
		///   A URL linking to online troubleshooting / manual.
		/// </summary>
		public string URL
		{
			get
			{ return url; }
		}

		public string RelatedLogMessage
		{
			get
			{ return relatedLogMessage; }
		}

		/// <summary>
		///   HTML representation of this condition. Can be used when outputting it to Email or Web Page.
		/// </summary>
		public override string ToHTML()
		{
			string lsRet = string.Format( lsHTMLFormat, WelmeVio.Globalization.LocalizedEnums.ToString( severity ), code, description, additionalInfo, url );

			return lsRet;
		}

		/// <summary>
		///   Plain text representation of this condition. Can be used to outpuit e.g. to log file or to GUI, as long as the
		///   component that supports line feed only. 
		/// </summary>
		public override string ToPlainText()
		{
			// The plain text format already uses "\n", so this replacement only affects "<br>"
			// that appears inside the inserted values.
			string lsRet = string.Format( lsPlainTextFormat, WelmeVio.Globalization.LocalizedEnums.ToString( severity ), code, description, additionalInfo, url ).Replace( "<br>", "\n" );

			return lsRet;
		}

		/// <summary>
		/// <see cref="WelmeVio.BA.Notifications.Notification.ToSmallSummary()"/>
		/// </summary>
		public override string ToSmallSummary()
		{
			string lsRet = string.Format( lsSmallSummaryFormat, WelmeVio.Globalization.LocalizedEnums.ToString( severity ), code, description, additionalInfo, url );

			return lsRet;
		}



		/// <summary>
		/// Writes an xml element for the icondition to specified <see cref="XmlWriter"/>
		/// </summary>
		internal void WriteXml( XmlTextWriter writer )
		{
			writer.WriteStartElement( "condition" );

			writer.WriteAttributeString( "severitycode", Severity.ToString() );
			// A fresh GUID is written on every call, so writing the same condition twice gives two
			// different ids.
			writer.WriteAttributeString( "conditionid", Guid.NewGuid().ToString( "N" ) );
			writer.WriteAttributeString( "conditioncode", Code.ToString() );
			// Writes the numeric value next to the name, so readers can match on either one.
			writer.WriteAttributeString( "conditionnum", ( ( int )Code ).ToString() );
			// Lower-cased so the attribute reads "true"/"false" rather than the .NET
			// "True"/"False".
			writer.WriteAttributeString( "showinsummarysection", ShowInSummarySection.ToString().ToLower() );


			BackupReportSection.WritePropertyElement( writer, "conditioncodetext", WelmeVio.Globalization.LocalizedEnums.ToString( Code ) );
			BackupReportSection.WritePropertyElement( writer, "severity", WelmeVio.Globalization.LocalizedEnums.ToString( Severity ) );
			BackupReportSection.WritePropertyElement( writer, "description", Description );
			BackupReportSection.WritePropertyElement( writer, "url", URL );
			// Skipped for null so the element is left out entirely.
			if ( AdditionalInfo != null )
			{
				// Only Environment.NewLine pairs are replaced; a bare "\n" stays as it is.
				string lsSafeAdditionalInfo = AdditionalInfo.Replace( Environment.NewLine, "<br />" );
				BackupReportSection.WritePropertyElement( writer, "additionalinfo", lsSafeAdditionalInfo );
			}
			BackupReportSection.WritePropertyElement( writer, "relatedlogmessage", RelatedLogMessage );


			writer.WriteEndElement();
		}


		/// <summary>
		/// Converts this condition to an xmlreader.
		/// </summary>
		internal System.Xml.XmlReader ToXml()
		{
			// The stream is never disposed here; the returned reader reads from it, so the stream
			// must stay open as long as the reader is in use.
			System.IO.MemoryStream loMS = new System.IO.MemoryStream();
			XmlTextWriter loWriter = new XmlTextWriter( loMS, System.Text.Encoding.UTF8 );
			WriteXml( loWriter );
			loWriter.Flush();
			// Rewound after the flush so the reader starts at the condition element and not at the
			// end of the stream.
			loMS.Position = 0;
			return new System.Xml.XmlTextReader( loMS );
		}


		/// <summary>
		/// Checks whether the anotherCondition is exactly the same as this conditio, i.e. all fields are the same.
		/// </summary>
		public bool IsExactlyTheSameAs( BackupCondition anotherCondition )
		{
			// ForceShow and ShowInSummarySection are not compared, so two conditions that differ
			// only in those flags count as the same. Strings are compared with ordinal ==.
			bool lbRet = anotherCondition != null
			&& anotherCondition.AdditionalInfo == this.AdditionalInfo
			&& anotherCondition.Code == this.Code
			&& anotherCondition.Description == this.Description
			&& anotherCondition.RelatedLogMessage == this.RelatedLogMessage
			&& anotherCondition.Severity == this.Severity
			&& anotherCondition.Source == this.Source
			&& anotherCondition.URL == this.URL;

			return lbRet;
		}


	}

}
