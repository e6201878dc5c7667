/*
 * Divides a month into fixed seven-day blocks counted from the 1st, whatever weekday the month
 * starts on: week 1 is days 1 to 7, week 2 is days 8 to 14, and week 5 is days 29 to 31. A date
 * maps to its block number. A block number maps back to the block's first day within the reference
 * date's month, or to MinValue when that day does not exist or has passed. The factories build
 * regular, range or single week selections, and the collection type lets several of them act as
 * one.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class MonthWeekSpecification: WeekSpecification
	{
		public static MonthWeekSpecification EveryWeek=CreateRegular(1,1);

		public MonthWeekSpecification() {}

		/// <summary>
		/// At most five blocks, since day 29 starts the fifth and no month reaches day 36.
		/// </summary>
		protected override int MaxItem() { return 5; }

		/// <summary>
		/// True when a date lies in the month's final seven days, which can include part of block
		/// 4. Example: in a 30-day month, day 24 (block 4) plus 7 is the 1st of the next month, so
		/// it is last.
		/// </summary>
		protected override bool IsLast(DateTime date) { return date.AddDays(7).Month!=date.Month; }

		/// <summary>
		/// Integer division forms the blocks: day 15 gives 14/7+1 = 3, and day 7 gives 6/7+1 = 1.
		/// </summary>
		public override int ItemFromDate(DateTime date) { return (date.Day-1)/7+1; }

		protected override DateTime DateFromItem(int item, DateTime date) {
			if (!IsValidItem(item)) throw new ArgumentException();
			// Example: item 5 gives day 29, which February of a non-leap year lacks, so MinValue
			// follows.
			int startOfWeek=(item-1)*7+1;
			if (startOfWeek>DateTime.DaysInMonth(date.Year,date.Month)) return DateTime.MinValue;
			DateTime d=new DateTime(date.Year,date.Month,startOfWeek);
			if (date>d) return DateTime.MinValue;
			return d;
		}

		public override string ToString() {
			return "Month weeks: "+base.ToString();
		}

		/// <summary>
		/// The start week must lie between 1 and 5, or ArgumentException is thrown.
		/// </summary>
		public static MonthWeekSpecification CreateRegular(int startMonthWeek, int frequency) { return CreateRegular(startMonthWeek,frequency,null); }
		public static MonthWeekSpecification CreateRegular(int startMonthWeek, int frequency, MonthWeekSpecification exclusion) { 
			MonthWeekSpecification s=new MonthWeekSpecification(); 
			InitializeRegular(s,startMonthWeek,frequency,exclusion);
			return s;
		}

		public static MonthWeekSpecification CreateRange(int startMonthWeek, int endMonthWeek) { return CreateRange(startMonthWeek,endMonthWeek,null); }
		public static MonthWeekSpecification CreateRange(int startMonthWeek, int endMonthWeek, MonthWeekSpecification exclusion) { 
			MonthWeekSpecification s=new MonthWeekSpecification(); 
			InitializeRange(s,startMonthWeek,endMonthWeek,exclusion);
			return s;
		}

		public static MonthWeekSpecification CreateSingle(int monthWeek) {
			MonthWeekSpecification s=new MonthWeekSpecification();
			InitializeSingle(s,monthWeek);
			return s;
		}
	}

	/// <summary>
	/// Members are checked only for their type. As an ICollection, the base class evaluates each
	/// member instead of a selection of its own.
	/// </summary>
	[Serializable] public class MonthWeekSpecificationCollection: MonthWeekSpecification, System.Collections.IList
	{
		System.Collections.ArrayList list;
		public MonthWeekSpecificationCollection() { list=System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList()); }
		
		public int Add(MonthWeekSpecification value) { return list.Add(value); }
		int System.Collections.IList.Add(object value) { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.Add must be a MonthWeekSpecification"); return list.Add((MonthWeekSpecification)value); }
		public void Clear() { list.Clear(); }
		public bool Contains(MonthWeekSpecification value) { return list.Contains(value); }
		bool System.Collections.IList.Contains(object value) { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.Contains must be a MonthWeekSpecification"); return list.Contains((MonthWeekSpecification)value); }
		public int IndexOf(MonthWeekSpecification value) { return list.IndexOf(value); }
		int System.Collections.IList.IndexOf(object value) { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.IndexOf must be a MonthWeekSpecification"); return list.IndexOf((MonthWeekSpecification)value); }
		public void Insert(int index, MonthWeekSpecification value) { list.Insert(index,value); }
		void System.Collections.IList.Insert(int index, object value) { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.Insert must be a MonthWeekSpecification"); list.Insert(index,(MonthWeekSpecification)value); }
		public bool IsFixedSize { get { return list.IsFixedSize; } }
		public bool IsReadOnly { get { return list.IsReadOnly; } }
		public void Remove(MonthWeekSpecification value) { list.Remove(value); }
		void System.Collections.IList.Remove(object value) { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.Remove must be a MonthWeekSpecification"); list.Remove((MonthWeekSpecification)value); }
		public void RemoveAt(int index) { list.RemoveAt(index); }
		public MonthWeekSpecification this[int index] { get { return (MonthWeekSpecification)list[index]; } set { list[index]=value; } }
		object System.Collections.IList.this[int index] { get { return list[index]; } set { if (!(value is MonthWeekSpecification)) throw new ArgumentException("Argument to MonthWeekSpecificationCollection.Item {set} must be a MonthWeekSpecification"); list[index]=(MonthWeekSpecification)value; } }
		public void CopyTo(Array array, int index) { list.CopyTo(array,index); }
		public int Count { get { return list.Count; } }
		public bool IsSynchronized { get { return list.IsSynchronized; } }
		public object SyncRoot { get { return list.SyncRoot; } }
		public System.Collections.IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}
}
