using System;

namespace WelmeVio.Data.Utils.Dates
{
	/// <summary>
	/// The DOS and Unix date conversions of the zip and tar formats; the legacy library's Dates
	/// does the work.
	/// </summary>
	internal static class Dates
	{
		public static DateTime FromDosDateTime(ushort dosDate, ushort dosTime)
		{
			return WelmeVio.Data.Legacy.Utils.Dates.Dates.FromDosDateTime(dosDate, dosTime);
		}

		public static void ToDosDateTime(DateTime dateTime, out ushort dosDate, out ushort dosTime)
		{
			WelmeVio.Data.Legacy.Utils.Dates.Dates.ToDosDateTime(dateTime, out dosDate, out dosTime);
		}

		public static DateTime FromUnixDateTime(uint unixDateTime)
		{
			return WelmeVio.Data.Legacy.Utils.Dates.Dates.FromUnixDateTime(unixDateTime);
		}

		public static uint ToUnixDateTime(DateTime dateTime)
		{
			return WelmeVio.Data.Legacy.Utils.Dates.Dates.ToUnixDateTime(dateTime);
		}
	}
}
