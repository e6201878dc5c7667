using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

using WelmeVio.Data.Utils.Collections;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>
	/// An item of an FTP folder listing.
	/// </summary>
	public class FtpItemInfo
	{
		/// <summary>
		/// Stands for "no item" where null has another meaning.
		/// </summary>
		public static readonly FtpItemInfo Empty = new FtpItemInfo();

		public FtpItemInfo()
		{
			Name = string.Empty;
			Link = string.Empty;
			Permissions = string.Empty;
			DateTime = DateTime.MinValue;
		}

		public FtpItemInfo(string name, FtpItemType type, long size, DateTime dateTime)
			: this()
		{
			Name = name;
			Type = type;
			Size = size;
			DateTime = dateTime;
		}

		public string Name { get; set; }

		public FtpItemType Type { get; set; }

		public long Size { get; set; }

		public DateTime DateTime { get; set; }

		/// <summary>
		/// The target of a link item.
		/// </summary>
		public string Link { get; set; }

		public string Permissions { get; set; }

		public bool IsEmpty
		{
			get { return object.ReferenceEquals(this, Empty); }
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The items of a folder listing.
	/// </summary>
	public class FtpItemInfoList : ListBase
	{
		public FtpItemInfoList()
		{
		}

		public FtpItemInfo this[int index]
		{
			get { return (FtpItemInfo)ListGetItem(index); }
		}

		public int Add(FtpItemInfo item)
		{
			return ListAdd(item);
		}

		public bool Contains(FtpItemInfo item)
		{
			return ListContains(item);
		}

		protected override void OnValidate(object value)
		{
			base.OnValidate(value);

			if (!(value is FtpItemInfo))
				throw new ArgumentException("Only FtpItemInfo items can be added to an FtpItemInfoList.", "value");
		}
	}

	/// <summary>
	/// Reads the lines of a listing in one server format. ParseLine returns null for a line it
	/// does not know, FtpItemInfo.Empty for a line it knows but that makes no item (yet), and
	/// the item otherwise; a null line marks the end of the listing.
	/// </summary>
	public abstract class FtpListingParser
	{
		protected static readonly string[] Months = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

		public abstract FtpItemInfo ParseLine(string line);

		protected virtual FtpItemInfo CreateItem()
		{
			return new FtpItemInfo();
		}

		protected static int MonthOf(string name)
		{
			int index = Array.IndexOf(Months, name.Substring(0, Math.Min(3, name.Length)).ToLowerInvariant());
			return index + 1;
		}
	}

	/// <summary>
	/// The "ls -l" listings of Unix servers:
	/// "drwxr-xr-x 2 owner group 4096 Mar 05 14:30 name" ("Mar 05 2019" for older items).
	/// </summary>
	public class FtpUnixListingParser : FtpListingParser
	{
		private static readonly Regex mg_regex = new Regex(
			@"^(?<type>[-dlbcps])(?<perm>[-rwxsStTl]{9})[+@.]?\s+\d+\s+(?:\S+\s+){1,2}?(?<size>\d+)\s+(?<month>[A-Za-z]{3})\s+(?<day>\d{1,2})\s+(?:(?<hour>\d{1,2}):(?<minute>\d{2})|(?<year>\d{4}))\s(?<name>.+)$",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public override FtpItemInfo ParseLine(string line)
		{
			if (line == null)
				return null;

			Match match = mg_regex.Match(line);
			if (!match.Success || MonthOf(match.Groups["month"].Value) == 0)
				return null;

			FtpItemInfo item = CreateItem();
			item.Permissions = match.Groups["perm"].Value;
			item.Size = long.Parse(match.Groups["size"].Value, NumberStyles.None, CultureInfo.InvariantCulture);

			int month = MonthOf(match.Groups["month"].Value);
			int day = int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture);
			if (match.Groups["year"].Success)
			{
				item.DateTime = new DateTime(int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture), month, day);
			}
			else
			{
				// Without a year the date is within the last twelve months.
				DateTime now = DateTime.Now;
				DateTime date = new DateTime(now.Year, month, day, int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture), 0);
				if (date > now.AddDays(1))
					date = date.AddYears(-1);

				item.DateTime = date;
			}

			string name = match.Groups["name"].Value;
			switch (match.Groups["type"].Value[0])
			{
				case 'd':
					item.Type = FtpItemType.Folder;
					break;
				case 'l':
					item.Type = FtpItemType.Link;
					int arrow = name.IndexOf(" -> ", StringComparison.Ordinal);
					if (arrow >= 0)
					{
						item.Link = name.Substring(arrow + 4);
						name = name.Substring(0, arrow);
					}
					break;
				default:
					item.Type = FtpItemType.File;
					break;
			}

			item.Name = name;
			return item;
		}
	}

	/// <summary>
	/// The listings of Windows (IIS) servers:
	/// "03-05-19  02:30PM       &lt;DIR&gt;          name" or "03-05-19  02:30PM    1234 name".
	/// </summary>
	public class FtpDosListingParser : FtpListingParser
	{
		private static readonly Regex mg_regex = new Regex(
			@"^(?<month>\d{2})-(?<day>\d{2})-(?<year>\d{2,4})\s+(?<hour>\d{1,2}):(?<minute>\d{2})\s*(?<ampm>[AaPp][Mm])?\s+(?:(?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+)$",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public override FtpItemInfo ParseLine(string line)
		{
			if (line == null)
				return null;

			Match match = mg_regex.Match(line);
			if (!match.Success)
				return null;

			int year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);
			if (year < 70)
				year += 2000;
			else if (year < 100)
				year += 1900;

			int hour = int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture);
			if (match.Groups["ampm"].Success)
			{
				bool pm = char.ToUpperInvariant(match.Groups["ampm"].Value[0]) == 'P';
				hour = hour % 12 + (pm ? 12 : 0);
			}

			FtpItemInfo item = CreateItem();
			item.DateTime = new DateTime(year, int.Parse(match.Groups["month"].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture), hour, int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture), 0);
			item.Type = match.Groups["dir"].Success ? FtpItemType.Folder : FtpItemType.File;
			item.Size = match.Groups["size"].Success ? long.Parse(match.Groups["size"].Value, CultureInfo.InvariantCulture) : 0;
			item.Name = match.Groups["name"].Value;
			return item;
		}
	}

	/// <summary>
	/// The listings of OpenVMS servers: "NAME.EXT;1   12/24  5-MAR-2019 14:30:00 [GROUP,OWNER] (RWED,RWED,RE,)",
	/// folders being "NAME.DIR;1".
	/// </summary>
	public class FtpVmsListingParser : FtpListingParser
	{
		private static readonly Regex mg_regex = new Regex(
			@"^(?<name>[^\s;]+);\d+\s+(?<size>\d+)(?:/\d+)?\s+(?<day>\d{1,2})-(?<month>[A-Za-z]{3})-(?<year>\d{4})\s+(?<hour>\d{1,2}):(?<minute>\d{2})(?::\d{2})?",
			RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public override FtpItemInfo ParseLine(string line)
		{
			if (line == null)
				return null;

			Match match = mg_regex.Match(line);
			if (!match.Success || MonthOf(match.Groups["month"].Value) == 0)
				return null;

			FtpItemInfo item = CreateItem();
			string name = match.Groups["name"].Value;
			if (name.EndsWith(".DIR", StringComparison.OrdinalIgnoreCase))
			{
				item.Type = FtpItemType.Folder;
				name = name.Substring(0, name.Length - 4);
			}
			else
			{
				item.Type = FtpItemType.File;
			}

			item.Name = name;
			// VMS sizes are counted in 512-byte blocks.
			item.Size = long.Parse(match.Groups["size"].Value, CultureInfo.InvariantCulture) * 512;
			item.DateTime = new DateTime(int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture), MonthOf(match.Groups["month"].Value), int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture), 0);
			return item;
		}
	}

	/// <summary>
	/// The parsers a client tries on each listing line, in order.
	/// </summary>
	public class FtpListingParserList : ListBase
	{
		public FtpListingParserList()
		{
		}

		/// <summary>
		/// Occurs for each item read from a listing; a receiver may change or refuse it.
		/// </summary>
		public event ParsingListingLineEventHandler ParsingListingLine;

		public FtpListingParser this[int index]
		{
			get { return (FtpListingParser)ListGetItem(index); }
		}

		public int Add(FtpListingParser parser)
		{
			return ListAdd(parser);
		}

		public void Insert(int index, FtpListingParser parser)
		{
			ListInsert(index, parser);
		}

		public void Remove(FtpListingParser parser)
		{
			ListRemove(parser);
		}

		public void Clear()
		{
			ListClear();
		}

		protected override void OnValidate(object value)
		{
			base.OnValidate(value);

			if (!(value is FtpListingParser))
				throw new ArgumentException("Only FtpListingParser items can be added to an FtpListingParserList.", "value");
		}

		/// <summary>
		/// Reads the listing's lines with the first parser that knows each one; lines no parser
		/// knows (such as "total 12") are skipped.
		/// </summary>
		internal FtpItemInfoList Parse(StringList lines)
		{
			FtpItemInfoList items = new FtpItemInfoList();
			ArrayList used = new ArrayList();

			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				foreach (FtpListingParser parser in this)
				{
					FtpItemInfo item = parser.ParseLine(line);
					if (item == null)
						continue;

					if (!used.Contains(parser))
						used.Add(parser);

					if (!item.IsEmpty)
						AddItem(items, line, item);

					break;
				}
			}

			// A parser that keeps an entry back until it knows it whole hands it over at the end.
			foreach (FtpListingParser parser in used)
			{
				FtpItemInfo item = parser.ParseLine(null);
				if (item != null && !item.IsEmpty)
					AddItem(items, string.Empty, item);
			}

			return items;
		}

		private void AddItem(FtpItemInfoList items, string line, FtpItemInfo item)
		{
			if (item.Name == "." || item.Name == "..")
				return;

			ParsingListingLineEventHandler handler = ParsingListingLine;
			if (handler != null)
			{
				ParsingListingLineEventArgs args = new ParsingListingLineEventArgs(line, item);
				handler(this, args);
				if (!args.Valid || args.Item == null)
					return;

				item = args.Item;
			}

			items.Add(item);
		}
	}

	/// <summary>
	/// A listing line and the item read from it; Valid set to false leaves the item out.
	/// </summary>
	public class ParsingListingLineEventArgs : EventArgs
	{
		public ParsingListingLineEventArgs(string line, FtpItemInfo item)
		{
			Line = line;
			Item = item;
			Valid = true;
		}

		public string Line { get; private set; }

		public FtpItemInfo Item { get; set; }

		public bool Valid { get; set; }
	}
}
