/*
 * Prints log events to the console as one-line summaries, filtered by an on/off flag and two level
 * masks read from appSettings when the logger is built. AddEvent checks the flag and
 * ShouldLogThisLevel, then builds a StandardLogEntry and writes its summary. The storage, rotation
 * and verbose-logging members throw InvalidOperationException or return DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace WelmeVio.Logging
{
	[Serializable]
	internal class ConsoleLog : IEventLogger
	{
		private Boolean isLogEnabled;
		private EventLevelView eventLevel;
		private ErrorLevelView errorLevel;

		public Boolean IsLogEnabled => this.isLogEnabled;
		public EventLevelView EventLevel => this.eventLevel;
		public ErrorLevelView ErrorLevel => this.errorLevel;

		public ConsoleLog()
		{
			AppSettingsSection appsettings = DebugLog.GetAppSettings();
			// With no settings, or a key absent or unparsable, the flag stays false and both masks
			// stay zero, so nothing is logged.
			if (appsettings != null)
			{
				List<String> allkeys = new List<String>(appsettings.Settings.AllKeys);
				String key;
				if (allkeys.Contains(key = "ConsoleLog.IsLogEnabled"))
				{
					try
					{
						// Any value whose upper-cased form starts with T turns logging on, e.g.
						// "true" or "t"; any other value turns it off.
						this.isLogEnabled = appsettings.Settings[key].Value.ToUpper().StartsWith("T");
					}
					catch
					{
					}
				}
				if (allkeys.Contains(key = "ConsoleLog.EventLevel"))
				{
					try
					{
						// The parse ignores case; a name it cannot parse throws, and the empty
						// catch leaves the mask at zero.
						this.eventLevel = (EventLevelView)Enum.Parse(typeof(EventLevelView), appsettings.Settings[key].Value, true);
					}
					catch
					{
					}
				}
				if (allkeys.Contains(key = "ConsoleLog.ErrorLevel"))
				{
					try
					{
						this.errorLevel = (ErrorLevelView)Enum.Parse(typeof(ErrorLevelView), appsettings.Settings[key].Value, true);
					}
					catch
					{
					}
				}
			}
		}

		public Boolean IsEnabled => this.IsLogEnabled;

		public void AddEvent(String level, String category, String title, String description, String errorNumber,
							 Exception exception, String[] attachments, String context)
		{
			if (!this.IsLogEnabled || !this.ShouldLogThisLevel(level))
				return;

			// Ticks are non-negative, so the modulo gives an id from 0 to Int32.MaxValue - 1,
			// which Convert.ToInt32 accepts.
			StandardLogEntry entry = new StandardLogEntry(Convert.ToInt32(DateTimeEx.Now.Ticks % Int32.MaxValue), level, category,
														  title, description, errorNumber, exception, attachments,
														  context);
			Console.WriteLine(entry.GetLineSummary());
		}

		public String[] GetLogFiles()
		{
			throw new InvalidOperationException();
		}

		public Boolean DeleteAll()
		{
			throw new InvalidOperationException();
		}

		public void Rotate()
		{
			throw new InvalidOperationException();
		}

		public ILogEntry[] GetCurrentEntries(Int32 num)
		{
			throw new InvalidOperationException();
		}

		public DateTime GetLastUpdatedTime()
		{
			throw new InvalidOperationException();
		}

		public Boolean ShouldLogThisLevel(String level)
		{
			// A level name is looked up first as an EventLevel, then as an ErrorLevel, and its
			// bits are ANDed with the matching mask; any shared bit means log, and a name in
			// neither enum is rejected.
			if (Enum.IsDefined(typeof(EventLevel), level))
			{
				return ((Int32)(EventLevel)Enum.Parse(typeof(EventLevel), level) & (Int32)this.EventLevel) > 0;
			}
			if (Enum.IsDefined(typeof(ErrorLevel), level))
			{
				return ((Int32)(ErrorLevel)Enum.Parse(typeof(ErrorLevel), level) & (Int32)this.ErrorLevel) > 0;
			}
			return false;
		}

		public DateTime EnableVerboseLogging()
		{
			return DateTime.MinValue;
		}

		public void DisableVerboseLogging()
		{
		}

		public DateTime GetVerboseLoggingExpiry()
		{
			return DateTime.MinValue;
		}
	}
}
