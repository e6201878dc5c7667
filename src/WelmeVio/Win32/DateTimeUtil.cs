namespace WelmeVio.Win32
{
	using System.Runtime.InteropServices;
	using System;

	/// <summary>
	/// Local clock access through SYSTEMTIME. The precision is whole milliseconds.
	/// </summary>
	[Serializable]
	public class DateTimeUtil
	{
		private class API
		{
			/// <summary>
			/// This function sets the current system-wide local time. In order to use this function, you must have
			/// the SE_SYSTEMTIME_NAME privilege.
			/// </summary>
			/// <param name="Time">A pointer to a SYSTEMTIME structure
			/// that contains the new local time. The wYear member of the SYSTEMTIME structure must be greater than
			/// 1601. The wDayOfWeek member of the SYSTEMTIME structure is ignored.</param>
			/// <returns>True if OK.</returns>
			[DllImport("Kernel32.dll")]
			public extern static bool SetLocalTime(ref SYSTEMTIME Time);

			/// <summary>
			/// This function obtains the current system local date and time.
			/// </summary>
			/// <param name="lpSystemTime">A pointer to a SYSTEMTIME structure to receive the current local date and time.</param>
			[DllImport("kernel32.dll")]
			public extern static void GetLocalTime(out SYSTEMTIME lpSystemTime);
		}

		/// <summary>
		/// Sets the System time to the given time.
		/// </summary>
		/// <param name="theTime">the time you wish it to be set to, must not have anything earlier than the year
		/// 1601.</param>
		public static void SetLocalTime(DateTime theTime)
		{
			SYSTEMTIME time = new SYSTEMTIME();

			time.FromDateTime(theTime);

			// The result is not checked. Without the system time privilege the clock stays
			// unchanged and no error is raised.
			API.SetLocalTime(ref time);
		}

		/// <summary>
		/// Gets the current system time.
		/// </summary>
		public static DateTime GetLocalTime()
		{
			SYSTEMTIME time = new SYSTEMTIME();

			API.GetLocalTime(out time);

			return time.ToDateTime();
		}

		/// <summary>
		/// This private structure is used to allow the SetLocalTime function to operate.
		/// </summary>
		struct SYSTEMTIME
		{
			public ushort wYear;

			// years after 1601, 4 digits

			public ushort wMonth;

			// Jan to Dec 1...12

			public ushort wDayOfWeek;

			// ignored in this case by SetLocalTime()

			public ushort wDay;

			// the day...
			public ushort wHour;

			// 0 ... 23 0:00 ... 23:00
			public ushort wMinute;

			// 0 ... 59
			public ushort wSecond;

			// 0 ... 59
			public ushort wMilliseconds;

			/// <summary>
			/// The casts cannot overflow because DateTime fields fit in ushort. Any sub-millisecond
			/// ticks are dropped.
			/// </summary>
			public void FromDateTime(DateTime time)
			{
				this.wYear = (ushort)time.Year;
				this.wMonth = (ushort)time.Month;
				this.wDayOfWeek = (ushort)time.DayOfWeek;
				this.wDay = (ushort)time.Day;
				this.wHour = (ushort)time.Hour;
				this.wMinute = (ushort)time.Minute;
				this.wSecond = (ushort)time.Second;
				this.wMilliseconds = (ushort)time.Millisecond;

			}

			/// <summary>
			/// Throws ArgumentOutOfRangeException if the fields do not form a valid date.
			/// </summary>
			public DateTime ToDateTime()
			{
				return new DateTime(
					this.wYear,
					this.wMonth,
					this.wDay,
					this.wHour,
					this.wMinute,
					this.wSecond,
					this.wMilliseconds
					);
			}

			public static DateTime ToDateTime(SYSTEMTIME time)
			{
				return time.ToDateTime();
			}
		}
	}
}
