using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Provides a means of parsing a file returned by the LIST command of an AS400 FTP server.
	/// </summary>
	public class FtpAS400ListingParser : FtpListingParser
	{
		/// <summary>
		/// A line matches either as a full entry (size, date, time, then *TYPE and name) or as only
		/// *TYPE and name. The date-time group is optional as a whole.
		/// </summary>
		private const string expression = "^(\\S+)?\\s+((?<size>\\d+)\\s+(?<month>\\d{1,2})/(?<day>\\d{1,2})/(?<year>\\d{2}|\\d{4})\\s+(?<time>\\d{1,2}:\\d{2}(:\\d{2})?)\\s+)?\\*(?<type>[A-Za-z0-9]+)\\s+(?<name>.+)$";
		/// <summary>
		/// Shared by all instances; .NET Regex instances can be used for matching from multiple
		/// threads.
		/// </summary>
		private static Regex mg_regex = new Regex(expression, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Entries are emitted one line late, because a following line may continue the name. This
		/// field holds the pending entry.
		/// </summary>
		private FtpItemInfo m_lastEntry;

		/// <summary>
		/// Initializes a new instance of the <see cref="FtpAS400ListingParser"/> class.
		/// </summary>
		public FtpAS400ListingParser()
		{
			// nothing
		}

		/// <summary>
		/// Parses the directory listing.
		/// </summary>
		/// <param name="line">A <see cref="String"/> that represents the directory listing.</param>
		/// <returns> An <see cref="FtpItemInfo"/> instance describing the contents of the listing.
		/// This method will return null if the LIST must continue</returns>
		public override FtpItemInfo ParseLine(string line)
		{
			// A null line flushes the last pending entry at the end of the listing.
			if (line == null)
			{
				FtpItemInfo pending = m_lastEntry;
				m_lastEntry = null;
				return pending;
			}

			Match match = mg_regex.Match(line);
			if (match.Success)
			{
				// Get the group handles
				Group gSize = match.Groups["size"];
				Group gMonth = match.Groups["month"];
				Group gDay = match.Groups["day"];
				Group gYear = match.Groups["year"];
				Group gTime = match.Groups["time"];
				Group gType = match.Groups["type"];
				Group gName = match.Groups["name"];

				if (gType.Success && gName.Success)
				{
					FtpItemInfo item = null;

					if (gSize.Success && gMonth.Success && gDay.Success
						&& gYear.Success && gTime.Success)
					{
						item = CreateItem();

						item.Size = long.Parse(gSize.Value, NumberStyles.None, CultureInfo.InvariantCulture);

						int month = int.Parse(gMonth.Value, NumberStyles.None, CultureInfo.InvariantCulture);
						int day = int.Parse(gDay.Value, NumberStyles.None, CultureInfo.InvariantCulture);
						int year = int.Parse(gYear.Value, NumberStyles.None, CultureInfo.InvariantCulture);

						// A month above 12 is read as day/month order and the two values are
						// swapped. For example, 25/03 becomes March 25.
						if (month > 12)
						{
							int temp = day;
							day = month;
							month = temp;
						}

						// Two-digit years pivot at 70. For example, 69 becomes 2069 and 70 becomes
						// 1970.
						if (year < 70)
							year += 2000;
						else if (year < 100)
							year += 1900;

						// An invalid date, such as 31 in both fields, throws
						// ArgumentOutOfRangeException, which this method does not catch.
						DateTime modified = new DateTime(year, month, day);
						if (gTime.Success)
							modified = modified.Add(DateTime.Parse(gTime.Value, CultureInfo.InvariantCulture).TimeOfDay);
						item.DateTime = modified;

						string name = gName.Value.TrimEnd(' ');
						if (name.EndsWith("/"))
						{
							item.Type = FtpItemType.Folder;
							name = name.Substring(0, name.Length - 1);
						}
						item.Name = name;

						// Type 0 means no type has been set yet; a trailing "/" on the name takes
						// precedence over the *TYPE code.
						if (item.Type == 0)
						{
							string lowName = gType.Value.ToUpper(CultureInfo.InvariantCulture);
							if (lowName == "DIR" || lowName == "DDIR" || lowName == "FLR")
								item.Type = FtpItemType.Folder;
							else
								item.Type = FtpItemType.File;
						}
						// The previous entry is returned and the new one is buffered in the
						// finally block. For the first entry, FtpItemInfo.Empty is returned
						// instead of null, because null means "continue".
						try
						{
							if (m_lastEntry == null)
								return FtpItemInfo.Empty;
							return m_lastEntry;
						}
						finally
						{
							m_lastEntry = item;
						}
					}
					else if (m_lastEntry == null)
					{
						// only name was written here without any other info
						item = CreateItem();
						string name = gName.Value.TrimEnd(' ');
						if (name.EndsWith("/"))
						{
							item.Type = FtpItemType.Folder;
							name = name.Substring(0, name.Length - 1);
						}
						item.Name = name;
						if (item.Type == 0)
						{
							string lowName = gType.Value.ToUpper(CultureInfo.InvariantCulture);
							if (lowName == "DIR" || lowName == "DDIR" || lowName == "FLR")
								item.Type = FtpItemType.Folder;
							else
								item.Type = FtpItemType.File;
						}
						return item;
					}
					else
					{
						// only continuation of file name here - some servers write it this way!
						try
						{
							// A name-only line extends the pending entry only when it starts with
							// that entry's name. Either way, the pending entry is returned and
							// cleared.
							if (gName.Value.StartsWith(m_lastEntry.Name))
							{
								string name = gName.Value.TrimEnd(' ');
								if (name.EndsWith("/"))
								{
									m_lastEntry.Type = FtpItemType.Folder;
									name = name.Substring(0, name.Length - 1);
								}
								m_lastEntry.Name = name;
							}
							return m_lastEntry;
						}
						finally
						{
							m_lastEntry = null;
						}
					}
				}
			}
			// Lines that do not match the pattern return null and do not disturb the pending
			// entry.
			return null;
		}
	}
}
