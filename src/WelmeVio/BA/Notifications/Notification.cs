/*
 * Abstract base for notifications that turn a report into a subject, plain text, HTML, a short
 * summary and attachment paths, which mail senders read through the virtual renderers. Subclasses
 * override those renderers and use the protected text helpers and the static formatters for
 * durations, integers and dates. The duration format strings are static and loaded once by the
 * static constructor.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.Notifications
{
	[Serializable, ClassSetting(ClassSectionType.Performance)]
	public abstract class Notification : SettingsBase, ILoggable
	{
		#region Common local strings

        /// <summary>
        /// The custom formats print nothing for a zero value, but callers only format nonzero
        /// parts.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerificationAttribute]
        private static string lsDurationDaysFormat = "{0}{1:###} days";
        [LocalizedSetting, LocalizedSettingVerificationAttribute]
        private static string lsDurationHoursFormat = "{0}{1:##} hours";
        [LocalizedSetting, LocalizedSettingVerificationAttribute]
        private static string lsDurationSecondsFormat = "{0}{1:##} seconds";
        [LocalizedSetting]
        private static string lsDurationMinimum = "< 1 second";
        [LocalizedSetting, LocalizedSettingVerificationAttribute]
        private static string lsDurationMinutesFormat = "{0}{1:##} minutes";

		static Notification()
		{
			// A static constructor runs before the type is first used, so whatever this loads into
			// the format strings is in place before any formatter reads them.
			StaticSettings.Load(typeof(Notification));
		}
		#endregion

		#region Constructors

		public Notification() {}
		/// <summary>
		/// Hands serialization data to the base so a derived notification can be rebuilt from a
		/// stream.
		/// </summary>
		public Notification(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion

		#region Virtual methods

		/// <summary>
		/// The defaults return fixed placeholder text, so a subclass that skips an override still
		/// yields a mail, with this text in it.
		/// </summary>
		public virtual string ToPlainText()
		{ return "Default Plain Text implementation."; }
		public virtual string ToHTML()
		{ return "Default HTML implementation."; }
		public virtual string ToSmallSummary()
		{ return "Defaults small summary implementation."; }
		public virtual string ToSubject()
		{ return "Default subject."; }
		/// <summary>
		/// An empty array rather than null, so a caller can wrap the result in a list without
		/// checking it first.
		/// </summary>
		public virtual string[] ToAttachments()
		{ return new string[0]; }

		#endregion

		#region Helper formatters

		// Plain Text specific
		protected string TextMajorHeader(string header, BackupReportStatus status)
		{
			// The underline matches the header length only, not the status suffix.
			return header + " - " + status.ToString() + "\n" 
				+ "".PadRight(header.Length, '=') + "\n";
		}
		protected string TextMinorHeader(string header)
		{
			// For example, "Files" gives "--- Files ---" and a newline.
			return "--- " + header + " ---\n";
		}
		protected string TextSmallBreak()
		{
			// Two newlines leave one blank line between blocks of text.
			return "\n\n";
		}

		/// <summary>
		/// Whole days replace the seconds part. For example, 1 day 2 h 0 m 5 s gives "1 days, 2
		/// hours", while 0:03:07 gives "3 minutes, 7 seconds". Anything below one second gives the
		/// minimum text.
		/// </summary>
		public static string GetDurationString(TimeSpan duration)
		{
			StringBuilder durationText = new StringBuilder();
			string prefix = string.Empty;
			if(duration.TotalDays >= 1)
			{
				// TotalDays includes the fraction, so flooring keeps whole days; 2.9 days prints
				// as 2.
				durationText.AppendFormat(lsDurationDaysFormat, prefix, (int) Math.Floor(duration.TotalDays));
				prefix = ", ";
			}
			// Hours, Minutes and Seconds are components, not totals, so only the remainder after
			// days shows; 26 hours gives "1 days, 2 hours".
			if(duration.Hours >= 1)
			{
				durationText.AppendFormat(lsDurationHoursFormat, prefix, duration.Hours);
				prefix = ", ";
			}
			if(duration.Minutes >= 1)
			{
				durationText.AppendFormat(lsDurationMinutesFormat, prefix, duration.Minutes);
				prefix = ", ";
			}
			if(duration.Seconds >= 1 && duration.TotalDays < 1)
			{
				durationText.AppendFormat(lsDurationSecondsFormat, prefix, duration.Seconds);
				prefix = ", ";
			}
			// A negative duration fails every test above and also ends here with the minimum text.
			if(durationText.Length == 0)
			{
				durationText.Append(lsDurationMinimum);
			}

			return durationText.ToString();
		}

		public static string GetIntegerString(ulong num)
		{
			// "N0" groups thousands with no decimals in the current culture; 1234567 gives
			// "1,234,567" under en-US.
			return num.ToString("N0");
		}

		public static string GetIntegerString(long num)
		{
			return num.ToString("N0");
		}

		public static string GetDateTimeString(DateTime dateTime)
		{
            // All date helpers take their patterns from one shared table, so every notification
            // prints dates alike.
            return dateTime.ToString(DateTimeFormats.Formats.LongDateTime);
		}

		public static string GetShortDateTimeString(DateTime dateTime)
		{
			return dateTime.ToString(DateTimeFormats.Formats.ShortDateTime);
		}

		public static string GetShortDateString(DateTime dateTime)
		{
			return dateTime.ToString(DateTimeFormats.Formats.ShortDateOnly);
		}

		public static string GetShortTimeString(DateTime dateTime)
		{
			return dateTime.ToString(DateTimeFormats.Formats.ShortTimeOnly);
		}

		#endregion

		#region ILoggable interface

		ILogCategory ILoggable.LogCategory
		{
			// The explicit interface member forwards to the typed property, so ILoggable callers
			// get the interface type and others get NotificationsLC.
			get { return this.LogCategory; }
		}

		public NotificationsLC LogCategory
		{
			get { return Notification.thisLogCategory; }
		}

		private static NotificationsLC thisLogCategory
		{
			// Every read creates a new category object.
			get { return new NotificationsLC(); }
		}

		#endregion
	}

}
