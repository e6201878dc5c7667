using System;

namespace WelmeVio.Licensing.Helpers
{
	/// <summary>
	/// mini datetime structure that can compress storage of a date
	/// up to about 136 years (from 2000->2136)
	/// </summary>
	[Serializable]
	public class MiniDateTime : IEquatable<MiniDateTime>
	{
		// total seconds since 1/1/2000
		// 4,294,967,295 seconds which is just over 136 years
		uint secondsPastStart;

		// 01/01/2000
		readonly DateTime START_DATE_TIME = new DateTime(2000, 1, 1);

		public bool IsInfinite
		{
			// Zero is a marker for no limit, not the start date itself.
			get { return secondsPastStart == 0; }
		}
		public bool IsMinimum
		{
			// One second past the start is a marker for the smallest date.
			get { return secondsPastStart == 1U; }
		}
		public bool IsMaximum
		{
			get { return secondsPastStart == uint.MaxValue; }
		}

		public MiniDateTime(string hexString)
		{
			// Throws on text that is not hex or does not fit 32 bits.
			secondsPastStart = Convert.ToUInt32(hexString, 16);
		}

		public override string ToString()
		{
			return secondsPastStart.ToString("X8"); // make it an 8 char hex string
		}

		public DateTime DateTime
		{
			get
			{
				// 01/01/2000 - Jan 1 12:00:00 AM UTC +
				// TotalSeconds between that and the stored datetime
                DateTime mdt = START_DATE_TIME;
                mdt = mdt.AddSeconds(secondsPastStart);
                // The offset is added to the start date and the result turned into local time.
                return mdt.ToLocalTime();
			}
		}

		public void Set(DateTime dateTime)
		{
			DateTime newDateTime = dateTime.ToUniversalTime();

			TimeSpan timeOffset = newDateTime.Subtract(START_DATE_TIME);
			// Keeps the offset within uint, e.g. a date before 2000 gives a negative count and
			// throws.
			if (timeOffset.TotalSeconds < 0 || timeOffset.TotalSeconds > uint.MaxValue)
			{
				throw new ArgumentException("dateTime is out of range");
			}

			// Fractional seconds are cut off.
			secondsPastStart = (uint)timeOffset.TotalSeconds;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is MiniDateTime))
				return false;

			return Equals((MiniDateTime)obj);
		}

		#region IEquatable<MiniDateTime> Members

		public bool Equals(MiniDateTime other)
		{
			// Throws when other is null.
			return secondsPastStart == other.secondsPastStart;
		}

		#endregion

		public override int GetHashCode()
		{
			return secondsPastStart.GetHashCode();
		}
	}
}
