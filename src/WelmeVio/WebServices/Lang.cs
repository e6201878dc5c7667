/*
 * Builds the browser's language script by filling placeholders in an embedded template and writing
 * it under the deployment folder. The values are enum display strings, culture names, date and
 * time patterns turned into PHP-style codes, duration words and build-specific values. Enum
 * strings come from a LocalizedStringGenerator, a composable function over a shared StringBuilder.
 * GetStringsJS wraps that output in a keyed block once for English and once for the translated
 * language.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Text;

using ServiceStack.Text;

using DisplayAttr = WelmeVio.Globalization.DescriptionAttribute;

namespace WelmeVio.WebServices
{
	using WelmeVio.Custom;

	public class Lang
	{
		/// <summary>
		/// Immutable wrapper around a function that appends entries to the builder it is given and
		/// returns it. Then composes two generators so that both write into the same builder, this
		/// one first.
		/// </summary>
		public class LocalizedStringGenerator
		{
			/// <summary>
			/// Appends nothing and returns the builder unchanged.
			/// </summary>
			public static LocalizedStringGenerator Empty { get { return new LocalizedStringGenerator( ( sb, e ) => sb ); } }

			public static LocalizedStringGenerator ForType<EnumType>()
			{
				return new LocalizedStringGenerator( GetStringsJSForType<EnumType> );
			}

			public LocalizedStringGenerator Then( LocalizedStringGenerator other )
			{
				return new LocalizedStringGenerator( ( sb, e ) => other.GetStringsJS( GetStringsJS( sb, e ), e ) );
			}

			Func<StringBuilder, bool, StringBuilder> f;
			LocalizedStringGenerator( Func<StringBuilder, bool, StringBuilder> f ) { this.f = f; }

			internal StringBuilder GetStringsJS( StringBuilder sb, bool english )
			{
				return f( sb, english );
			}

			/// <summary>
			/// EnumType must be an enum, or Enum.GetValues throws ArgumentException. For English,
			/// the first DisplayAttr with a non-null Description replaces the member name;
			/// otherwise LocalizedEnums supplies the text. The text is JSON-serialized for quoting
			/// and escaping, so a member Foo described as Foo bar yields three tabs, "Foo": "Foo
			/// bar", and a trailing comma.
			/// </summary>
			private static StringBuilder GetStringsJSForType<EnumType>( StringBuilder sb, bool english )
			{
				var type = typeof( EnumType );

				foreach ( EnumType value in Enum.GetValues( type ) )
				{
					var name = value.ToString();
					if ( english )
					{
						foreach ( DisplayAttr da in type.GetField( value.ToString() ).GetCustomAttributes( typeof( DisplayAttr ), false ) )
						{
							if ( da.Description != null )
							{
								name = da.Description;
								break;
							}
						}
					} else
					{
						name = LocalizedEnums.ToString( value as Enum );
					}

					sb = sb.AppendFormat(
						"\t\t\t\"{0}\": {1},\n",
						value,
						JsonSerializer.SerializeToString( name ) );
				}
				return sb;
			}
		}

		public static void GenerateCultureLangJSFile( LocalizedStringGenerator enumGenerator, string langJsName, string libFolder )
		{
			// Runs before any CurrentCulture read below, so the culture it leaves on the thread
			// decides [[DEFAULTCULTURE]] and all four date and time patterns.
			LocalizationMode.EnsureCorrectCultureOnCurrentThread();

			var dir = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, libFolder, "bootstrap", "js" );
			DirectoryEx.CreateDirectoryWithRetryNoException( dir );
			// The file goes to BaseDirectory/libFolder/bootstrap/js/langJsName and is overwritten
			// on each call, because the StreamWriter below does not append.
			var filepath = Path.Combine( dir, langJsName );

			// The template is stored as a byte-array resource named lang_js and is decoded as
			// UTF-8.
			var stream = ( byte[] ) new ComponentResourceManager( typeof( Lang ) ).GetObject( "lang_js" );
			var str = Encoding.UTF8.GetString( stream );
			var defaultstr = GetStringsJS( true, enumGenerator );

			string lang = "";
			// Without Localize or VisualCheck the translated block stays empty, so only the
			// English block is emitted; Localize also wins over VisualCheck below.
			if ( LocalizationMode.Localize || LocalizationMode.VisualCheck )
				lang = GetStringsJS( false, enumGenerator );

			str = str.Replace( "[[DEFAULTLANG]]", LocalizationMode.Localize ? LocalizationMode.TestCulture
				: LocalizationMode.VisualCheck ? "bob"
				: "en" );
			str = str.Replace( "[[DEFAULTCULTURE]]", CultureInfo.CurrentCulture.ToString() );
			str = str.Replace( "[[ENGLISHSTRINGS]]", defaultstr );
			str = str.Replace( "[[TRANSLATEDSTRINGS]]", lang );
			str = str.Replace( "[[DATEFORMAT]]", ConvertNetToPHP( "D" ) );
			str = str.Replace( "[[DATEFORMATSHORT]]", ConvertNetToPHP( "d" ) );
			str = str.Replace( "[[TIMEFORMAT]]", ConvertNetToPHP( "T" ) );
			str = str.Replace( "[[TIMEFORMATSHORT]]", ConvertNetToPHP( "t" ) );
			str = str.Replace( "[[DURATIONDAYSTEXT]]", TimeSpanFormatter.DurationDaysText );
			str = str.Replace( "[[DURATIONHOURSTEXT]]", TimeSpanFormatter.DurationHoursText );
			str = str.Replace( "[[DURATIONMINUTESTEXT]]", TimeSpanFormatter.DurationMinutesText );
			str = str.Replace( "[[DURATIONSECONDSTEXT]]", TimeSpanFormatter.DurationSecondsText );
			str = str.Replace( "[[REMOTECONSOLECLIENTDOWNLOADURL]]", GetRemoteConsoleClientDownloadUrl() );

			str = str.Replace( "[[PURCHASENAME]]", GetPurchaseName() );

			using ( var sw = new StreamWriter( filepath, false, Encoding.UTF8 ) )
				sw.Write( str );
		}

		private static string GetRemoteConsoleClientDownloadUrl()
		{
			return string.Format( "https://www.vendor.example/product/downloadrcclient.php?build={0}", CustomBuild.Instance.Name );
		}

		private static string GetPurchaseName()
		{
			return CustomBuild.Instance.Name;
		}

		static string GetStringsJS( bool english, LocalizedStringGenerator enumGenerator )
		{
			var sb = new StringBuilder();

			sb = enumGenerator.GetStringsJS( sb, english );

			sb.Append( "\t\t\t\"\": \"\"\n" ); // session wants 2 extra chars in array before error if not present, nice to close off with quote not comma!

			// Wraps the entries as one keyed object, a tab, "en": { for English, the entries, then
			// }, with a trailing comma so blocks can sit one after another in the template.
			return string.Format( "\t\"{0}\": {{\n{1}\n\t}},\n",
				english ? "en" : LocalizationMode.VisualCheck ? "bob" : LocalizationMode.TestCulture,
				sb.ToString() );
		}

		public static string ConvertNetToPHP( string format )
		{
			if ( string.IsNullOrEmpty( format ) ) return "";

			var svrFormat = new StringBuilder( 128 );
			var character = "";

			// The standard specifiers d, D, t and T are expanded to the current culture's
			// patterns; any other string is treated as a custom pattern as it stands.
			switch ( format.Trim() )
			{
				case "d":
					format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
					break;
				case "D":
					format = CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
					break;
				case "t":
					format = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
					break;
				case "T":
					format = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
					break;
			}

			//Split by delimiters but keep delimiters
			for ( var match = Regex.Match( format, @"(\\)?(dd?d?d?|MM?M?M?|yy?y?y?|hh?|HH?|mm?|ss?|tt?|S)|.", RegexOptions.IgnoreCase ); match.Success; match = match.NextMatch() )
			{
				// The regex takes runs of up to four d, M or y, up to two h, H, m, s or t, each
				// with an optional leading backslash, and otherwise one character. Matching
				// ignores case but the switch does not, so mm still reaches its own case. For
				// example, h:mm tt splits into h, :, mm, space, tt and becomes g:i a.
				character = match.Value;
				switch ( character )
				{
					case "dd":
						svrFormat.Append( "d" ); // day of month (leading 0)
						break;
					case "ddd":
						svrFormat.Append( "D" ); // day of week (3 letter)
						break;
					case "d":
						svrFormat.Append( "j" ); // day of month (no leading 0)
						break;
					case "dddd":
						svrFormat.Append( "l" ); // day of week (full)
						break;
					case "MMMM":
						svrFormat.Append( "F" ); // month (full)
						break;
					case "MM":
						svrFormat.Append( "m" ); // month (numerical with leading 0)
						break;
					case "MMM":
						svrFormat.Append( "M" ); // month (3 letter text)
						break;
					case "M":
						svrFormat.Append( "n" ); // month (numerical, no leading 0)
						break;
					case "yyyy":
						svrFormat.Append( "Y" ); // year (full - 4 digit)
						break;
					case "yy":
						svrFormat.Append( "y" ); // year (2 digit)
						break;
					case "tt":
						svrFormat.Append( "a" ); // lowercase am/pm
						break;
					case "h":
						svrFormat.Append( "g" ); // 12-hour (no leading 0)
						break;
					case "H":
						svrFormat.Append( "G" ); // 24-hour (no leading 0)
						break;
					case "hh":
						svrFormat.Append( "h" ); // 12-hour (with leading 0)
						break;
					case "HH":
						svrFormat.Append( "H" ); // 24-hour (with leading 0)
						break;
					case "mm":
						svrFormat.Append( "i" ); // minutes (with leading 0)
						break;
					case "ss":
						svrFormat.Append( "s" ); // seconds (with leading 0)
						break;
					// Unmapped tokens, single characters and backslash-escaped tokens are copied
					// unchanged.
					default:
						svrFormat.Append( character );
						break;
				}
			}

			return svrFormat.ToString();
		}
	}
}
