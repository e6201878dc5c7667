/*
 * Supplies helpers for turning backup report XML into HTML: status and condition summaries, icon
 * file names, alternating row colours, formatted numbers and dates, unique element ids and
 * translated strings. Methods that read the report take XPathNodeIterator arguments, and every
 * public method returns a string, so results can be written straight into generated markup. Image
 * names, the row colour and HTML fragments are static settings loaded once per type. The option to
 * throw on a missing translation is a persisted per-user setting. Instances keep state between
 * calls: the build-safe flag, the test-restore flag and the row toggle.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Reflection;
using System.Collections;
using System.ServiceModel;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Globalization;

using WelmeVio.BA.DateTimeFormats;
using WelmeVio.BA.Notifications;

namespace WelmeVio.BA.BackupReporting
{
  [
    Serializable, 
    ClassSetting(ClassSectionType.UserSpecific),
  ] 
  public class HtmlReportExtensionObject : SettingsBase
  {
    /// <summary>
    /// Prefixed to icon file names in img src attributes, e.g. "../imgs/warning.png".
    /// </summary>
    [StaticSetting]
    public const string ImagesUrl = "../imgs/";

    /// <summary>
    /// Background colour that DarkerEvery2nd returns for shaded rows.
    /// </summary>
    [StaticSetting]
    protected static string STR_F8F8FF = "#F5F5FC";

    [StaticSetting]
    protected static string STR_Yellowwarninggif = "warning.png";
    [StaticSetting]
    protected static string STR_MinorWarningPng = "minorWarning.png";
    [StaticSetting]
    protected static string STR_Redcrossgif = "error.png";
    [StaticSetting]
    protected static string STR_Greentickgif = "success.png";
    [StaticSetting]
    protected static string STR_Informationpng = "info.png";
    [StaticSetting]
    protected static string STR_CancelledPng = "cancel.png";

    /// <summary>
    /// {0} receives the localized name of any status other than Success.
    /// </summary>
    [StaticSetting]
    protected static string STR_SpanClassstatusHeaderHighlight0span = "<span class=\"statusHeaderHighlight\">{0}</span>";

    [StaticSetting]
    protected static string STR_SpanClassheader = "<span class=\"header\">";

    [StaticSetting]
    protected static string STR_Span = "</span>";

    /// <summary>
    /// {0} is ImagesUrl and {1} an icon file name; GetStatusSummary appends this after the status
    /// text.
    /// </summary>
    [StaticSetting]
    protected static string STR_ImgSrc01Border0Aligntop = " <img src=\"{0}{1}\" border=\"0\" align=\"top\" style=\"margin-left=3px;margin-bottom=3px;\"/>";

    /// <summary>
    /// {0} is a count with a severity name, {1} ImagesUrl and {2} the severity icon.
    /// </summary>
    [StaticSetting]
    protected static string STR_SpanClassheader1spanImgSrc23Border0Aligntop = "<span class=\"header\">{0}</span> <img src=\"{1}{2}\" border=\"0\" align=\"top\" style=\"margin-left=3px;margin-bottom=3px;\"/>";

    #region ThrowExceptionIfTranslationStringNotFound
    /// <summary>
    /// Persisted per user; the setter saves at once.
    /// </summary>
    [ Setting ]
    private bool throwExceptionIfTranslationStringNotFound;
    public bool ThrowExceptionIfTranslationStringNotFound
    {
      get
      {
        return throwExceptionIfTranslationStringNotFound;
      }
      set
      {
        throwExceptionIfTranslationStringNotFound = value;
        SaveSettings();
      }
    }
    #endregion ThrowExceptionIfTranslationStringNotFound

    #region IsTestRestoreReport

    /// <summary>
    /// Not persisted; it must be set before LookupTranslatedString is called for the "_TR" variants
    /// to be preferred.
    /// </summary>
    [NonSetting]
    private bool _isTestRestoreReport;
    public bool IsTestRestoreReport
    {
      get
      {
        return _isTestRestoreReport;
      }
      set
      {
        _isTestRestoreReport = value;
      }
    }
    #endregion IsTestRestoreReport
    #region DarkerEvery2nd

    /// <summary>
    /// Toggle read by DarkerEvery2nd; it starts true, so the first row is shaded unless it is
    /// swapped first.
    /// </summary>
    [NonSetting]
    private bool darkerEvery2nd = true;
    #endregion DarkerEvery2nd

    #region BuildSafe
    /// <summary>
    /// Set only by the public constructor and not persisted.
    /// </summary>
    [NonSetting]
    private bool buildSafeVersion = false;
    #endregion BuildSafe

    /// <summary>
    /// The default constructor.
    /// </summary>
    public HtmlReportExtensionObject( bool buildSafeVersion )
    {
      // Loads the persisted settings and saves them back; buildSafeVersion is assigned afterwards
      // and is not one of them.
      base.LoadSettings();
      SaveSettings();

      this.buildSafeVersion = buildSafeVersion;
    }

    static HtmlReportExtensionObject()
    {
      // Loads the static image names and HTML fragments before any instance uses them.
      StaticSettings.Load(typeof(HtmlReportExtensionObject));
    }

    /// <summary>
    /// The Deserialization constructor.
    /// </summary>
    public HtmlReportExtensionObject( SerializationInfo info, StreamingContext context ) : base( info, context )
    {
    }
    
    /// <summary>
    /// Returns a lowercased string of the build-safe setting.
    /// </summary>
    public string BuildSafeVersion()
    {
      // bool.ToString gives "True" or "False", lowered here to "true" or "false".
      return buildSafeVersion.ToString().ToLower();
    }

    /// <summary>
    /// Returns the HTML representation of a backup status.
    /// </summary>
    public string HtmlBackupReportStatus( string statusAsString )
    {
      try
      {
        // Parsing ignores case; an unknown name is logged and yields null instead of an exception.
        return HtmlBackupReportStatus( (BackupReportStatus) Enum.Parse( typeof( BackupReportStatus ), statusAsString, true ) );
      }
      catch ( Exception e )
      {
        EventLog.UnsavedLog(e.ToString());
        return null;
      }
    }

    /// <summary>
    /// Returns the HTML representation of a backup status.
    /// </summary>
    protected string HtmlBackupReportStatus( BackupReportStatus status )
    {
      if ( status != BackupReportStatus.Success )
      {
        return string.Format( STR_SpanClassstatusHeaderHighlight0span, LocalizedEnums.ToString( status ) );
      }

      return LocalizedEnums.ToString( status );
    }

    public string GetStatusSummary( XPathNodeIterator xit, bool includeIcons )
    {
      // An iterator fresh from a select sits before its first node at position 0, so it is moved
      // onto that node; an iterator already advanced is used as it is.
      if ( ( xit.CurrentPosition == 0 ) && ( xit.Count > 0 ) )
      {
        xit.MoveNext();
      }

      string statusAsString = xit.Current.SelectSingleNode( "@statuscode" ).Value;
      
      try
      {
        BackupReportStatus status = (BackupReportStatus) Enum.Parse( typeof( BackupReportStatus ), statusAsString, true );
        bool s = status == BackupReportStatus.Success;

        // When the node has condition children, their summary replaces the status text entirely.
        // The status name is used only when that summary is empty, which includes the case where
        // no severity could be parsed.
        string txt = HtmlConditionSummary( xit, includeIcons );
        if ( txt == string.Empty )
        {
          if ( includeIcons )
          {
            txt += STR_SpanClassheader;
          }
          
          txt += LocalizedEnums.ToString( status );
          
          if ( includeIcons )
          {
            txt += STR_Span;
          }

          if ( includeIcons )
          {
            txt += string.Format( STR_ImgSrc01Border0Aligntop, ImagesUrl, GetStatusIcon( status ) );
          }
        }
        
        return txt;
      }
      catch ( Exception e )
      {
        // An unparsable status code is logged and produces null.
        EventLog.UnsavedLog(e.ToString());
        return null;
      }
    }
    
    public string ShowHyperlinkOnSummary( XPathNodeIterator xit )
    {
      StringBuilder sb = new StringBuilder();
      while ( xit.MoveNext() )
      {
        sb.Append( xit.Current.Value );
      }

      // Joins the text of every node and returns "false" if the marker BA4314 appears anywhere in
      // it, otherwise "true"; an empty node set gives "true".
      return ( !( sb.ToString().Contains( "BA4314" ) ) ).ToString().ToLower();
    }

    public string HtmlConditionSummary( XPathNodeIterator xit, bool includeIcons )
    {
      XPathNodeIterator xitConditions = xit.Current.Select( "condition" );
      if ( xitConditions.Count == 0 )
      {
        return string.Empty;
      }

      Hashtable severityCounts = new Hashtable();

      while( xitConditions.MoveNext() )
      {
        string severityAsString = xitConditions.Current.SelectSingleNode( "severity" ).Value;
        try
        {
          // Unparsable severities are logged and skipped, so they add to no count.
          BackupConditionSeverity severity = LocalizedEnums.Parse<BackupConditionSeverity>(severityAsString, true);

          if ( severityCounts.ContainsKey(severity) )
          {
            uint count = (uint)severityCounts[ severity ];
            // Counts are stored as boxed uint, which the unboxing cast requires; storing an int 1
            // instead of 1U would make that cast throw.
            severityCounts[ severity ] = ++count;
          }
          else
          {
            severityCounts.Add( severity, 1U );
          }
        }
        catch ( Exception e )
        {
          EventLog.UnsavedLog(e.ToString());
        }
      }

      StringBuilder condSummary = new StringBuilder();
      string separator = string.Empty;

      string acc = null;
      // Walks severities in Enum.GetNames order and joins the non-null texts with ", ". acc holds
      // the previous text, so a separator appears only between entries. With severity A counted
      // twice and B once, in that enum order, the result is "2 As, 1 B", using localized names.
      foreach ( string severityAsString in Enum.GetNames( typeof( BackupConditionSeverity ) ) )
      {
        BackupConditionSeverity severity = LocalizedEnums.Parse<BackupConditionSeverity>(severityAsString, true);

        string severitySummary = GetConditionSummary( severityCounts, severity, includeIcons );
        
        if ( acc != null )
        {
          condSummary.Append( separator + acc );
          
          separator = ", ";
        }
        
        acc = severitySummary;
      }
      
      if ( acc != null )
      {
        condSummary.Append( separator + acc );
      }

      return condSummary.ToString();
    }

    private string GetConditionSummary( Hashtable severityCounts, BackupConditionSeverity severity, bool includeIcons )
    {
      // Null for a severity with no count, so the caller skips it.
      if ( ! severityCounts.ContainsKey( severity ) )
      {
        return null;
      }
      
      // The plural "s" is added for any count except 1: 1 gives "1 X", while 0 or 3 give "0 Xs" or
      // "3 Xs".
      string s = string.Format( "{0} {1}{2}", 
                 (uint)severityCounts[ severity ],
                 LocalizedEnums.ToString( severity ),
                 ( (uint)severityCounts[ severity ] != 1 ) ? "s" : string.Empty );

      if ( includeIcons )
      {
        s = string.Format( 
              STR_SpanClassheader1spanImgSrc23Border0Aligntop , 
              s, 
              ImagesUrl,
              GetSeverityIcon( severity ) );
      }

      return s;
    }
    
    /// <summary>
    /// On an unparsable name the input string itself is returned after logging.
    /// </summary>
    public string GetSeverityIcon( string severityString )
    {
      try
      {
        BackupConditionSeverity severity = LocalizedEnums.Parse<BackupConditionSeverity>(severityString, true);
        return GetSeverityIcon( severity );
      }
      catch ( Exception e )
      {
        EventLog.UnsavedLog(e.ToString());
        return severityString;
      }
    }
    
    /// <summary>
    /// Critical and UltraCritical share the error icon; any severity not listed gets the success
    /// icon.
    /// </summary>
    protected string GetSeverityIcon( BackupConditionSeverity severity )
    {
      switch ( severity )
      {
        case BackupConditionSeverity.MinorWarning:
          return STR_MinorWarningPng;

        case BackupConditionSeverity.MajorWarning:
          return STR_Yellowwarninggif;

        case BackupConditionSeverity.Critical:
        case BackupConditionSeverity.UltraCritical:
          return STR_Redcrossgif;

        case BackupConditionSeverity.Information:
          return STR_Informationpng;
      }

      return STR_Greentickgif;
    }
    
    /// <summary>
    /// On an unparsable status the input string itself is returned after logging.
    /// </summary>
    public string GetStatusIcon( string statusAsString )
    {
      try
      {
        return GetStatusIcon( (BackupReportStatus) Enum.Parse( typeof( BackupReportStatus ), statusAsString, true ) );
      }
      catch ( Exception e )
      {
        EventLog.UnsavedLog(e.ToString());
        return statusAsString;
      }
    }
    
    /// <summary>
    /// Errors and Unknown share the error icon; Success and any status not listed get the success
    /// icon.
    /// </summary>
    protected string GetStatusIcon( BackupReportStatus status )
    {
      switch ( status )
      {
        case BackupReportStatus.MinorWarnings:
          return STR_MinorWarningPng;

        case BackupReportStatus.MajorWarnings:
          return STR_Yellowwarninggif;

        case BackupReportStatus.Cancelled:
          return STR_CancelledPng;

        case BackupReportStatus.Errors:
        case BackupReportStatus.Unknown:
          return STR_Redcrossgif;
      }

      return STR_Greentickgif;
    }

    /// <summary>
    /// Returns an empty string so a call adds nothing to the output. Reset turns shading on, and
    /// calling SwapDarkerEvery2nd once per row makes DarkerEvery2nd alternate between the colour
    /// and empty.
    /// </summary>
    public string ResetDarkerEvery2nd()
    {
      darkerEvery2nd = true;
      return string.Empty;
    }
    
    public string SwapDarkerEvery2nd()
    {
      darkerEvery2nd = ! darkerEvery2nd;
      return string.Empty;
    }

    public string DarkerEvery2nd()
    {
      if ( ! darkerEvery2nd )
      {
        return string.Empty;
      }
     
      return STR_F8F8FF;
    }

    /// <summary>
    /// Formatting is delegated to Notification's static helpers.
    /// </summary>
    public string GetDurationString( TimeSpan duration )
    {
      return Notification.GetDurationString( duration );
    }

    public string GetIntegerString( ulong num )
    {
      return Notification.GetIntegerString( num ); ;
    }
    
    public string GetDateTimeString( DateTime dateTime )
    {
      return Notification.GetDateTimeString( dateTime ); ;
    }

    /// <summary>
    /// The "x" prefix keeps the id from starting with a digit; format "N" gives 32 hex digits
    /// without hyphens.
    /// </summary>
    public string GetUniqRowId()
    {
      return "x" + Guid.NewGuid().ToString( "N" ); 
    }
    
    /// <summary>
    /// Builds the field name as "ls" + stringName and reads that static field from the named class
    /// in this namespace; for example ("HTMLReportForm", "ReportCannotBeShown") reads
    /// lsReportCannotBeShown.
    /// </summary>
    public string LookupTranslatedString( string className, string stringName, string defaultValue )
    {
      string s = string.Empty;
      
      string fieldName = "ls" + stringName;

      try
      {
        // Without an assembly name, Type.GetType searches only the calling assembly and the core
        // library. An unknown class yields null, and the GetField call below then throws into the
        // catch.
        Type type = Type.GetType( "WelmeVio.BA.BackupReporting." + className );
        // FlattenHierarchy adds public and protected static fields of base classes; private fields
        // declared in a base are not found.
        BindingFlags fieldLookupFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        FieldInfo field = null;

        // For test restore reports, prefer the "_TR" translations over the default ones.
        if ( _isTestRestoreReport )
        {
          field = type.GetField( fieldName + "_TR", fieldLookupFlags );
        }

        if (field == null)
        {
          field = type.GetField( fieldName, fieldLookupFlags );
        }
        
        // A missing field leaves field null and this line throws; the catch then either wraps and
        // throws, or falls back to defaultValue.
        s = field.GetValue(null).ToString();
      }
      catch ( Exception e )
      {
        if ( ThrowExceptionIfTranslationStringNotFound )
        {
          ApplicationException ex = new ApplicationException( string.Format( "Failed to find translated string '{0}' at '{1}' class.", stringName, className ), e );
          throw ex;
        }
        else
        {
          s = defaultValue;
        }
      }
      
      // The found string and defaultValue are both HTML-encoded before they are returned.
      return BackupReportSection.HTMLEncode( s, true );
    }
  }
}
