using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Logging;

namespace WelmeVio.Diagnostics
{
	/// <summary>
	/// A named count that goes up and down (calls made, calls under way), remembering the highest
	/// value it reached.
	/// </summary>
	public class PerformanceDiscreteCounter
	{
		private readonly string _name;
		private readonly bool _loggingEnabled;
		private long _value;
		private long _valueMax;

		public PerformanceDiscreteCounter(string name, bool loggingEnabled)
		{
			_name = name;
			_loggingEnabled = loggingEnabled;
		}

		public long Increment()
		{
			var value = Interlocked.Increment(ref _value);
			long max;
			while (value > (max = Interlocked.Read(ref _valueMax)) && Interlocked.CompareExchange(ref _valueMax, value, max) != max)
			{
			}
			Log(value);
			return value;
		}

		public long Decrement()
		{
			var value = Interlocked.Decrement(ref _value);
			Log(value);
			return value;
		}

		public long GetValue()
		{
			return Interlocked.Read(ref _value);
		}

		public long GetValueMax()
		{
			return Interlocked.Read(ref _valueMax);
		}

		private void Log(long value)
		{
			if (_loggingEnabled)
			{
				EventLog.LogDebugVerbose(nameof(PerformanceDiscreteCounter), $"{_name}: {value}");
			}
		}

		public override string ToString()
		{
			return $"{_name}: {GetValue()} (max {GetValueMax()})";
		}
	}

	/// <summary>
	/// Two counts of events (counter one, counter two) kept per second over the last
	/// timeWindowSeconds: how many of the first a second, the average and highest of that, and what
	/// share of all events the second ones are. Timestamps are milliseconds from any fixed start.
	/// </summary>
	public class PerformanceTimeWindowPairCounter
	{
		private readonly string _name;
		private readonly int _timeWindowSeconds;
		private readonly bool _keepMax;
		private readonly bool _keepAverage;
		private readonly SortedDictionary<long, long[]> _seconds = new SortedDictionary<long, long[]>();
		private readonly object _sync = new object();
		private long _counterOneMax;
		private long _firstSecond = -1;

		public PerformanceTimeWindowPairCounter(string name, int timeWindowSeconds, bool keepMax, bool keepAverage)
		{
			_name = name;
			_timeWindowSeconds = Math.Max(1, timeWindowSeconds);
			_keepMax = keepMax;
			_keepAverage = keepAverage;
		}

		/// <summary>
		/// Counts one event of counter two when isCounterTwo, else of counter one.
		/// </summary>
		public void Increment(long timestampMs, bool isCounterTwo)
		{
			var second = timestampMs / 1000;
			lock (_sync)
			{
				if (_firstSecond < 0)
				{
					_firstSecond = second;
				}
				if (!_seconds.TryGetValue(second, out var counts))
				{
					_seconds[second] = counts = new long[2];
				}
				counts[isCounterTwo ? 1 : 0]++;
				if (_keepMax && counts[0] > _counterOneMax)
				{
					_counterOneMax = counts[0];
				}
				Drop(second);
			}
		}

		private void Drop(long currentSecond)
		{
			var oldest = currentSecond - _timeWindowSeconds;
			foreach (var second in _seconds.Keys.TakeWhile(s => s <= oldest).ToList())
			{
				_seconds.Remove(second);
			}
		}

		/// <summary>
		/// Counter one's events in the second of timestampMs.
		/// </summary>
		public long GetCounterOne(long timestampMs)
		{
			lock (_sync)
			{
				return _seconds.TryGetValue(timestampMs / 1000, out var counts) ? counts[0] : 0;
			}
		}

		public long GetCounterOneMax()
		{
			lock (_sync)
			{
				return _counterOneMax;
			}
		}

		/// <summary>
		/// Counter one's events a second over the window (or the time since the first event, if
		/// shorter); -1 when nothing was counted or averages aren't kept.
		/// </summary>
		public int GetAvgInt32(long timestampMs)
		{
			var second = timestampMs / 1000;
			lock (_sync)
			{
				if (!_keepAverage || _firstSecond < 0)
				{
					return -1;
				}
				Drop(second);
				var seconds = Math.Min(_timeWindowSeconds, second - _firstSecond + 1);
				var total = _seconds.Values.Sum(c => c[0]);
				return (int)Math.Round((double)total / Math.Max(1, seconds));
			}
		}

		/// <summary>
		/// Counter two's share of the events in the window, in percent; -1 when there were none.
		/// </summary>
		public int GetRatioInt32(long timestampMs)
		{
			lock (_sync)
			{
				Drop(timestampMs / 1000);
				var one = _seconds.Values.Sum(c => c[0]);
				var two = _seconds.Values.Sum(c => c[1]);
				if (one + two == 0)
				{
					return -1;
				}
				return (int)(two * 100 / (one + two));
			}
		}

		public override string ToString()
		{
			lock (_sync)
			{
				return $"{_name}: {_seconds.Values.Sum(c => c[0])}/{_seconds.Values.Sum(c => c[1])} in {_timeWindowSeconds} s (max {_counterOneMax}/s)";
			}
		}
	}

	/// <summary>
	/// A value between 0 and maxValue that changes at most once per update window, unless a
	/// change is forced.
	/// </summary>
	public class PerformanceUpdateWindowMaxCounter32
	{
		private readonly string _name;
		private readonly int _maxValue;
		private readonly long _updateWindowMs;
		private readonly object _sync = new object();
		private int _value;
		private long _lastUpdateMs = long.MinValue;

		public PerformanceUpdateWindowMaxCounter32(string name, int maxValue, int updateWindowSeconds)
		{
			_name = name;
			_maxValue = maxValue;
			_updateWindowMs = updateWindowSeconds * 1000L;
		}

		public int GetValue()
		{
			lock (_sync)
			{
				return _value;
			}
		}

		/// <summary>
		/// Adds addValue (kept within 0 and the maximum) when forced or when the last change is at
		/// least an update window before elapsedMs; true when the value changed.
		/// </summary>
		public bool AddValue(long elapsedMs, int addValue, bool forceUpdate)
		{
			lock (_sync)
			{
				if (!forceUpdate && _lastUpdateMs != long.MinValue && elapsedMs - _lastUpdateMs < _updateWindowMs)
				{
					return false;
				}
				var value = Math.Max(0, Math.Min(_maxValue, _value + addValue));
				if (value == _value)
				{
					return false;
				}
				_value = value;
				_lastUpdateMs = elapsedMs;
				return true;
			}
		}

		public override string ToString()
		{
			return $"{_name}: {GetValue()} of {_maxValue}";
		}
	}
}
