/*
 * Keeps restore options in a SortedList keyed by ProtectionFromTime. Callers can look one up by
 * time, list those touching a given day, or step through them from a current position. The
 * constructor fixes the overall time range that lookups test first, and GetOptionForTime walks the
 * sorted options to find one covering a time or, if asked, the nearest one. MoveTo, MoveNext,
 * MovePrev and the CurrentOption setter all change the one shared index that CurrentOption reads.
 */
using System;
using System.Collections;

namespace WelmeVio.DB
{
	[Serializable]
	public class RestoreOptionsNavigator : IEnumerable, ICollection
	{
		private SortedList options = null;
		/// <summary>
		/// -1 means there is no current option; MoveNext and MovePrev throw until MoveTo or the
		/// CurrentOption setter gives a valid index.
		/// </summary>
		private int currentIndex = -1;

		/// <summary>
		/// Start inverted so that, with no options, every time falls outside the range.
		/// </summary>
		private DateTime minProtectionTime = DateTime.MaxValue;
		private DateTime maxProtectionTime = DateTime.MinValue;

		private string instance = null;
		public string Instance { get { return this.instance; } }
		private string database = null;
		public string Database { get { return this.database; } }

		private RestoreOptionsNavigator() {}
		internal RestoreOptionsNavigator(string instance, string database, RestoreOption[] options)
		{
			this.instance = instance;
			this.database = database;

			this.options = new SortedList();
			RestoreOption lastOption = null;
			foreach (RestoreOption option in options)
			{
				// Takes the ProtectionFromTime of the first element in the array as passed, not
				// the smallest one.
				if (minProtectionTime == DateTime.MaxValue)
					minProtectionTime = option.ProtectionFromTime;

				// A later option with the same ProtectionFromTime as one already added is dropped,
				// because SortedList rejects duplicate keys.
				if (!this.options.ContainsKey(option.ProtectionFromTime))
				{
					this.options.Add(option.ProtectionFromTime, option);
					lastOption = option;
				}
			}
			// Comes from the last option added, in array order.
			if (lastOption != null)
				maxProtectionTime = lastOption.ProtectionToTime;
		}

		// options maintained as a sorted list of backups w/ the earliest protection time first, most recent last

		public RestoreOption this[DateTime preferredTime]
		{
			get
			{
				return this.GetOptionForTime(preferredTime, true);
			}
		}

		/// <summary>
		/// Example: options cover 1:00–2:00 and 4:00–5:00, and the caller asks for 3:30. The first
		/// option ends before 3:30, so it becomes earlyOption. The second starts after 3:30, so an
		/// exact lookup returns null, while a closest lookup compares 1:30 against 0:30 and returns
		/// the 4:00 option.
		/// </summary>
		public RestoreOption GetOptionForTime(DateTime preferredTime, bool onlyReturnExactMatch)
		{
			if (preferredTime < this.minProtectionTime || preferredTime > this.maxProtectionTime)
			{
				// When the time is out of range and closest matches are allowed, the walk below
				// still decides the result.
				if (onlyReturnExactMatch)
					return null;
			}

			// exact match or closest?

			RestoreOption earlyOption = null;
			foreach (RestoreOption option in this.options.Values)
			{
				if (preferredTime < option.ProtectionFromTime)
				{
					// okay, we've found one that's later than the specified time
					if (onlyReturnExactMatch)
						return null;
					else
						return GetClosestOfTwoOptions(preferredTime, earlyOption, option);
				}

				if (preferredTime <= option.ProtectionToTime)
				{
					// this is an exact match
					return option;
				}
				else
				{
					earlyOption = option;
				}
			}

			// Reached only when the time lies after every option's ProtectionToTime, so a closest
			// lookup returns the latest option, or null when there are none.
			if (onlyReturnExactMatch)
				return null;
			else
				return earlyOption;
		}

		public RestoreOption[] GetOptionsForDate(DateTime date)
		{
			ArrayList options = new ArrayList();

			foreach (RestoreOption option in this.options.Values)
			{
                // Keeps an option that starts or ends on the same calendar day as date, or whose
                // span strictly contains date's full timestamp.
                if (option.ProtectionFromTime.Date != date.Date && option.ProtectionToTime.Date != date.Date
                    && !(option.ProtectionFromTime < date && date < option.ProtectionToTime))
                    continue;

				options.Add(option);
			}

			return (RestoreOption[])options.ToArray(typeof(RestoreOption));
		}

		/// <summary>
		/// Ties go to the later option: when both gaps are equal, firstDelta &gt;= secondDelta
		/// picks lateOption.
		/// </summary>
		private static RestoreOption GetClosestOfTwoOptions(DateTime preferredTime, RestoreOption earlyOption, RestoreOption lateOption)
		{
			if (earlyOption == null)
				return lateOption;
			if (lateOption == null)
				return earlyOption;

			long firstDelta = preferredTime.Ticks - earlyOption.ProtectionToTime.Ticks;
			long secondDelta = lateOption.ProtectionFromTime.Ticks - preferredTime.Ticks;

			if (firstDelta >= secondDelta)
				return lateOption;
			else
				return earlyOption;
		}

		public RestoreOption CurrentOption
		{
			get
			{
				if (this.currentIndex < 0)
					return null;
				return this.options.GetByIndex(this.currentIndex) as RestoreOption;
			}
			set
			{
				// The value must already be in the list; if it is not, the index is left unchanged
				// and an exception is thrown.
				if (!this.options.ContainsValue(value))
					throw new InvalidOperationException("Invalid option");

				this.currentIndex = this.options.IndexOfValue(value);
			}
		}
		public void MoveTo(DateTime dateTime)
		{
			this.MoveTo(dateTime, true);
		}

		public void MoveTo(DateTime dateTime, bool onlyToExactMatch)
		{
			// An option whose ProtectionFromTime equals dateTime exactly is found by key first.
			// Otherwise the time lookup decides, and a null result leaves currentIndex at -1.
			currentIndex = options.IndexOfKey(dateTime);
			if (currentIndex >= 0)
				return;

			this.currentIndex = options.IndexOfValue(this.GetOptionForTime(dateTime, onlyToExactMatch));
		}

		public void MoveNext()
		{
			if (this.currentIndex < 0)
				throw new InvalidOperationException("There are no items to move to");
			if (this.currentIndex >= this.options.Count - 1)
				throw new InvalidOperationException("Cannot MoveNext past the last item");
			this.currentIndex++;
		}
		public void MovePrev()
		{
			if (this.currentIndex < 0)
				throw new InvalidOperationException("There are no items to move to");
			if (this.currentIndex <= 0)
				throw new InvalidOperationException("Cannot MovePrev before the first item");
			this.currentIndex--;
		}

		#region IEnumerable Members
		public IEnumerator GetEnumerator()
		{
			return options.Values.GetEnumerator();
		}
		#endregion
		#region ICollection Members

		/// <summary>
		/// SortedList.CopyTo writes DictionaryEntry pairs, not bare RestoreOption values.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			options.CopyTo(array,index);
		}

		public int Count
		{
			get
			{
				return options.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return options.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return options.SyncRoot;
			}
		}

		#endregion
	}
}
