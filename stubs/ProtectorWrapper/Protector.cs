// Stand-in for ProtectorWrapper, the managed wrapper of the backup protector (a Windows file-system
// minifilter driver that lets only whitelisted programs write to the protected backup paths).
// The driver can't be had here: this protector keeps its filters in memory, numbers them as the
// driver does, and starts and stops without blocking anything, so the code that manages the
// filters runs as it would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorWrapper
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}

	[Flags]
	public enum FilterFlags
	{
		NONE = 0
	}

	/// <summary>A protected path and the programs allowed to write under it.</summary>
	public class ProtectorFilter
	{
		public FilterFlags Flags { get; set; }

		public string Path { get; set; }

		public List<string> Whitelist { get; set; }

		/// <summary>The driver's number for the filter, set when it is added.</summary>
		public int Index { get; set; }

		/// <summary>Whether two filters protect the same path (case and a trailing separator aside).</summary>
		public static bool PathsMatch(ProtectorFilter a, ProtectorFilter b)
		{
			if (a == null || b == null || a.Path == null || b.Path == null)
				return false;
			return string.Equals(a.Path.TrimEnd('\\', '/'), b.Path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
		}
	}

	public class Protector
	{
		public delegate void LogEvent(LogLevel logLevel, string message);

		public static readonly Protector Instance = new Protector("Protector");

		public static readonly Protector InstanceER = new Protector("ProtectorER");

		private readonly object sync = new object();
		private readonly List<ProtectorFilter> filters = new List<ProtectorFilter>();
		private readonly string name;
		private int nextIndex = 1;

		private Protector(string name)
		{
			this.name = name;
		}

		public event LogEvent Log;

		public bool Installed
		{
			get { return true; }
		}

		public bool Started { get; private set; }

		public IReadOnlyList<ProtectorFilter> Filters
		{
			get
			{
				lock (sync)
					return filters.ToList();
			}
		}

		public bool Start()
		{
			Started = true;
			Write(LogLevel.Info, name + " started");
			return true;
		}

		public bool Stop()
		{
			Started = false;
			Write(LogLevel.Info, name + " stopped");
			return true;
		}

		public bool AddFilter(ProtectorFilter filter)
		{
			return AddOrUpdateFilters(new List<ProtectorFilter> { filter });
		}

		/// <summary>
		/// A filter for a path already protected replaces the old one and takes its number; a new
		/// path gets the next number.
		/// </summary>
		public bool AddOrUpdateFilters(List<ProtectorFilter> newFilters)
		{
			lock (sync)
			{
				foreach (ProtectorFilter filter in newFilters)
				{
					int at = filters.FindIndex(f => ProtectorFilter.PathsMatch(f, filter));
					if (at >= 0)
					{
						filter.Index = filters[at].Index;
						filters[at] = filter;
						Write(LogLevel.Debug, "updated filter " + filter.Index + " " + filter.Path);
					}
					else
					{
						filter.Index = nextIndex++;
						filters.Add(filter);
						Write(LogLevel.Debug, "added filter " + filter.Index + " " + filter.Path);
					}
				}
			}
			return true;
		}

		/// <summary>False where one of the filters is not held.</summary>
		public bool DeleteFilters(IEnumerable<ProtectorFilter> oldFilters)
		{
			bool all = true;
			lock (sync)
			{
				foreach (ProtectorFilter filter in oldFilters)
				{
					int at = filters.FindIndex(f => f.Index == filter.Index && ProtectorFilter.PathsMatch(f, filter));
					if (at < 0)
						at = filters.FindIndex(f => ProtectorFilter.PathsMatch(f, filter));
					if (at < 0)
					{
						all = false;
						continue;
					}
					filters.RemoveAt(at);
					Write(LogLevel.Debug, "deleted filter " + filter.Path);
				}
			}
			return all;
		}

		private void Write(LogLevel level, string message)
		{
			LogEvent log = Log;
			if (log != null)
				log(level, message);
		}
	}
}
