using System;
using WelmeVio.Globalization;


namespace WelmeVio.DB
{
	/// <summary>
	/// Wrapper for the message from the SQL server and its severity.
	/// </summary>
	[Serializable]
	public class SqlMessage
	{
		/// <summary>
		/// The verification attribute's argument matches the two placeholders the format uses: {0}
		/// severity, {1} message text.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsSqlMessageStringFormat = "{0}:\n{1}";

		/// <summary>
		/// The message delivered from SQL.
		/// </summary>
		public readonly string Message;
		/// <summary>
		/// The severity of the message.
		/// </summary>
		public readonly SqlMessageSeverity Severity;

		static SqlMessage()
		{
			// set the static settings
			LocalizedSettings.Load(typeof(SqlMessage));
		}
		public SqlMessage(string message, SqlMessageSeverity severity)
		{
			this.Message = message;
			this.Severity = severity;
		}
		/// <summary>
		/// String representation for SqlMessage. This should be used by consumers to display the
		/// message to a user.
		/// </summary>
		/// <returns>String representation</returns>
		public override string ToString()
		{
			// Severity is localized through LocalizedEnums, so the display text depends on the
			// loaded localized settings.
			return String.Format(lsSqlMessageStringFormat, LocalizedEnums.ToString(this.Severity), this.Message);
		}
	}
}
