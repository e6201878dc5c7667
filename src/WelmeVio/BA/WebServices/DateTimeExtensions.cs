using System;

namespace WelmeVio.BA.WebServices
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// How long ago the time was (negative for a time still to come), measured against the
		/// clock of its own kind, so a UTC time is not taken for a local one.
		/// </summary>
		public static TimeSpan SafeSubtractFromNow(this DateTime dateTime)
		{
			var now = dateTime.Kind == DateTimeKind.Utc ? DateTimeEx.UtcNow : DateTimeEx.Now;
			return now - dateTime;
		}
	}
}
