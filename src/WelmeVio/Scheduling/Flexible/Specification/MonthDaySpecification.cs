/*
 * Selects days within a month, either by calendar day number (1 to 31) or by position among the
 * month's weekdays or weekend days. ItemFromDate turns a date into such a position, and
 * DateFromItem turns a position back into a date no earlier than a reference date. IsLast tells
 * whether a date is the final matching day of its month. Static factories build regular, range or
 * single selections. The collection type groups several specifications so that the base class
 * consults each member in turn.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class MonthDaySpecification: DaySpecification
	{
		/// <summary>
		/// Shared instance that selects every calendar day: a regular selection starting at day 1
		/// with frequency 1.
		/// </summary>
		public static MonthDaySpecification EveryDay=CreateRegular(1,1);
		
		/// <summary>
		/// Set only by the constructors. It is true for plain day-of-month numbering and false when
		/// DayType filters which days are counted; DayType keeps its default value when this is
		/// true.
		/// </summary>
		public readonly bool IsEveryDay;
		public readonly DayType DayType;

		public MonthDaySpecification() { IsEveryDay=true; }
		public MonthDaySpecification(DayType dayType) { IsEveryDay=false; DayType=dayType; }

		/// <summary>
		/// Upper bound that IsValidItem checks items against. A month has at most 31 days, 23
		/// weekdays (a 31-day month starting on a Monday has 20 plus Monday to Wednesday) or 10
		/// weekend days (a 31-day month starting on a Saturday). Any other DayType throws.
		/// </summary>
		protected override int MaxItem() { 
			if (IsEveryDay) return 31; 
			if (DayType==DayType.Weekday) return 23; 
			if (DayType==DayType.Weekend) return 10; 
			throw new Exception("Wasn't expecting that");
		}

		/// <summary>
		/// For typed specifications, steps forward a day at a time: a later day of the same type
		/// means the date is not last, and reaching the next month first means it is. Example for
		/// weekdays: Friday the 29th of a 30-day month skips Saturday the 30th, then reaches the
		/// 1st of the next month, so it is last.
		/// </summary>
		protected override bool IsLast(DateTime date) {
			if (IsEveryDay) return date.AddDays(1).Month!=date.Month;
			int month=date.Month;
			do {
				date=date.AddDays(1);
				if (date.Month!=month) return true;
			} while (!IsCorrectDayType(date.DayOfWeek));
			return false;
		}

		/// <summary>
		/// Counts matching days from the 1st up to, but not including, date, starting at 1. Example
		/// for weekdays in a month whose 1st is a Monday: Wednesday the 3rd counts Monday and
		/// Tuesday and returns 3. A date of the wrong type returns -1.
		/// </summary>
		public override int ItemFromDate(DateTime date) {
			if (IsEveryDay) return date.Day;
			if (!IsCorrectDayType(date.DayOfWeek)) return -1;
			int day=1;
			for (DateTime d=new DateTime(date.Year,date.Month,1);d<date;d=d.AddDays(1)) if (IsCorrectDayType(d.DayOfWeek)) ++day;
			return day;
		}

		/// <summary>
		/// Returns DateTime.MinValue when the item does not exist in date's month or falls before
		/// date, and throws ArgumentException when the item is outside the valid range.
		/// </summary>
		protected override DateTime DateFromItem(int item, DateTime date) {
			if (!IsValidItem(item)) throw new ArgumentException();
			if (IsEveryDay) {
				// Example: item 31 in a 30-day month yields MinValue.
				if (item>DateTime.DaysInMonth(date.Year,date.Month)) return DateTime.MinValue;
				DateTime d=new DateTime(date.Year,date.Month,item);
				if (date>d) return DateTime.MinValue;
				return d;
			}
			// Counts matching days forward from the 1st of date's month, so item is a position
			// within the month.
			int day=0;
			DateTime candidate=new DateTime(date.Year,date.Month,1);
			DateTime found=candidate;
			// The loop stops at the item-th match or at the month's end, and found keeps the
			// latest match. Example: weekend item 10 in a month with 8 weekend days ends with day
			// 8, so MinValue follows.
			while (day<item && candidate.Month==date.Month) {
				if (IsCorrectDayType(candidate.DayOfWeek)) {
					day++;
					found=candidate;
				}
				candidate=candidate.AddDays(1);
			}
			// Counting stops at the month's end, and an item earlier than the reference day is not
			// returned.
			if (day!=item || date>found) return DateTime.MinValue;
			return found;
		}

		public override string ToString() {
			if (IsEveryDay) return "Month days: "+base.ToString();
			return WelmeVio.Globalization.LocalizedEnums.ToString(DayType)+": "+base.ToString();
		}

		/// <summary>
		/// Every-day factories check the start or end day number against 1 to 31. The DayType
		/// overloads below check it against the typed MaxItem instead.
		/// </summary>
		public static MonthDaySpecification CreateRegular(int startMonthDay, int frequency) { return CreateRegular(startMonthDay,frequency,null); }
		public static MonthDaySpecification CreateRegular(int startMonthDay, int frequency, MonthDaySpecification exclusion) { 
			MonthDaySpecification s=new MonthDaySpecification(); 
			InitializeRegular(s,startMonthDay,frequency,exclusion);
			return s;
		}

		public static MonthDaySpecification CreateRange(int startMonthDay, int endMonthDay) { return CreateRange(startMonthDay,endMonthDay,null); }
		public static MonthDaySpecification CreateRange(int startMonthDay, int endMonthDay, MonthDaySpecification exclusion) { 
			MonthDaySpecification s=new MonthDaySpecification(); 
			InitializeRange(s,startMonthDay,endMonthDay,exclusion);
			return s;
		}

		/// <summary>
		/// Takes no exclusion because InitializeSingle always clears it.
		/// </summary>
		public static MonthDaySpecification CreateSingle(int monthDay) {
			MonthDaySpecification s=new MonthDaySpecification();
			InitializeSingle(s,monthDay);
			return s;
		}

		public static MonthDaySpecification CreateRegular(DayType dayType, int startDay, int frequency) { return CreateRegular(dayType,startDay,frequency,null); }
		public static MonthDaySpecification CreateRegular(DayType dayType, int startDay, int frequency, MonthDaySpecification exclusion) { 
			MonthDaySpecification s=new MonthDaySpecification(dayType); 
			InitializeRegular(s,startDay,frequency,exclusion);
			return s;
		}

		public static MonthDaySpecification CreateRange(DayType dayType, int startDay, int endDay) { return CreateRange(dayType,startDay,endDay,null); }
		public static MonthDaySpecification CreateRange(DayType dayType, int startDay, int endDay, MonthDaySpecification exclusion) { 
			MonthDaySpecification s=new MonthDaySpecification(dayType);
			InitializeRange(s,startDay,endDay,exclusion);
			return s;
		}

		public static MonthDaySpecification CreateSingle(DayType dayType, int day) {
			MonthDaySpecification s=new MonthDaySpecification(dayType);
			InitializeSingle(s,day);
			return s;
		}

		/// <summary>
		/// Saturday and Sunday count as weekend and every other day as a weekday. &amp;&amp; binds
		/// tighter than ||, so each side pairs one kind of day with its DayType.
		/// </summary>
		bool IsCorrectDayType(DayOfWeek dayOfWeek) {
			bool weekDay=dayOfWeek!=DayOfWeek.Saturday && dayOfWeek!=DayOfWeek.Sunday;
			return weekDay && DayType==DayType.Weekday || !weekDay && DayType==DayType.Weekend;
		}
	}
	
	/// <summary>
	/// Because this type is an ICollection, the base Specification's Contains, GetNext and ToString
	/// iterate the members instead of using a selection of its own, which these constructors never
	/// set. The inner ArrayList is wrapped by ArrayList.Synchronized.
	/// </summary>
	[Serializable] public class MonthDaySpecificationCollection: MonthDaySpecification, System.Collections.IList
	{
		System.Collections.ArrayList list;
		public MonthDaySpecificationCollection() { list=System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList()); }
		public MonthDaySpecificationCollection(DayType dayType): base(dayType) { list=System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList()); }
		
		/// <summary>
		/// Rejects members whose IsEveryDay differs from the collection's; DayType itself is not
		/// compared.
		/// </summary>
		public int Add(MonthDaySpecification value) { if (value.IsEveryDay!=IsEveryDay) throw new ArgumentException(); return list.Add(value); }
		int System.Collections.IList.Add(object value) { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.Add must be a MonthDaySpecification"); return Add((MonthDaySpecification)value); }
		public void Clear() { list.Clear(); }
		public bool Contains(MonthDaySpecification value) { return list.Contains(value); }
		bool System.Collections.IList.Contains(object value) { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.Contains must be a MonthDaySpecification"); return list.Contains((MonthDaySpecification)value); }
		public int IndexOf(MonthDaySpecification value) { return list.IndexOf(value); }
		int System.Collections.IList.IndexOf(object value) { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.IndexOf must be a MonthDaySpecification"); return list.IndexOf((MonthDaySpecification)value); }
		public void Insert(int index, MonthDaySpecification value) { if (value.IsEveryDay!=IsEveryDay) throw new ArgumentException(); list.Insert(index,value); }
		void System.Collections.IList.Insert(int index, object value) { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.Insert must be a MonthDaySpecification"); Insert(index,(MonthDaySpecification)value); }
		public bool IsFixedSize { get { return list.IsFixedSize; } }
		public bool IsReadOnly { get { return list.IsReadOnly; } }
		public void Remove(MonthDaySpecification value) { list.Remove(value); }
		void System.Collections.IList.Remove(object value) { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.Remove must be a MonthDaySpecification"); list.Remove((MonthDaySpecification)value); }
		public void RemoveAt(int index) { list.RemoveAt(index); }
		public MonthDaySpecification this[int index] { get { return (MonthDaySpecification)list[index]; } set { list[index]=value; } }
		object System.Collections.IList.this[int index] { get { return list[index]; } set { if (!(value is MonthDaySpecification)) throw new ArgumentException("Argument to MonthDaySpecificationCollection.Item {set} must be a MonthDaySpecification"); list[index]=(MonthDaySpecification)value; } }
		public void CopyTo(Array array, int index) { list.CopyTo(array,index); }
		public int Count { get { return list.Count; } }
		public bool IsSynchronized { get { return list.IsSynchronized; } }
		public object SyncRoot { get { return list.SyncRoot; } }
		public System.Collections.IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}
}
