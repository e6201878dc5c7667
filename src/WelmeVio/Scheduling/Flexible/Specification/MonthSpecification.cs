/*
 * Selects months of the year, numbered 1 to 12. A date maps to its month number, and a month
 * number maps back to the first day of that month in the reference date's year. Instances come
 * only from the static factories, which validate the start, end or single month through the base
 * class and attach an optional exclusion. The collection type holds several month specifications
 * so the base logic can treat them as one: it takes the earliest next match and accepts a month if
 * any member does.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class MonthSpecification: DateSpecification
	{
		/// <summary>
		/// Shared instance that selects every month: a regular selection starting at month 1 with
		/// frequency 1.
		/// </summary>
		public static MonthSpecification EveryMonth=CreateRegular(1,1);

		/// <summary>
		/// Protected, so plain instances come only from the factories below or through the
		/// collection subclass.
		/// </summary>
		protected MonthSpecification() {}

		protected override int MaxItem() { return 12; }

		public override int ItemFromDate(DateTime date) { return date.Month; }

		/// <summary>
		/// The result never falls in a later year. It is the 1st of month item in date's own year,
		/// or MinValue once date is past that day. Example: a reference of 15 March gives MinValue
		/// for item 3 and 1 April for item 4.
		/// </summary>
		protected override DateTime DateFromItem(int item, DateTime date) {
			if (!IsValidItem(item)) throw new ArgumentException();
			DateTime d=new DateTime(date.Year,item,1);
			if (date>d) return DateTime.MinValue;
			return d;
		}

		public override string ToString() { return "Months: "+base.ToString(); }

		/// <summary>
		/// The start month is checked against 1 to 12 before the selection is built.
		/// InitializeRegular does not check frequency itself.
		/// </summary>
		public static MonthSpecification CreateRegular(int startMonth, int frequency) { return CreateRegular(startMonth,frequency,null); }
		public static MonthSpecification CreateRegular(int startMonth, int frequency, MonthSpecification exclusion) { 
			MonthSpecification s=new MonthSpecification(); 
			InitializeRegular(s,startMonth,frequency,exclusion);
			return s;
		}

		/// <summary>
		/// Both endpoints must lie between 1 and 12; an out-of-range endpoint throws
		/// ArgumentException naming this type.
		/// </summary>
		public static MonthSpecification CreateRange(int startMonth, int endMonth) { return CreateRange(startMonth,endMonth,null); }
		public static MonthSpecification CreateRange(int startMonth, int endMonth, MonthSpecification exclusion) { 
			MonthSpecification s=new MonthSpecification(); 
			InitializeRange(s,startMonth,endMonth,exclusion);
			return s;
		}

		public static MonthSpecification CreateSingle(int month) {
			MonthSpecification s=new MonthSpecification();
			InitializeSingle(s,month);
			return s;
		}
	}

	/// <summary>
	/// Unlike the day collection, Add and Insert accept any MonthSpecification. The object
	/// overloads of IList reject other types with ArgumentException.
	/// </summary>
	[Serializable] public class MonthSpecificationCollection: MonthSpecification, System.Collections.IList
	{
		System.Collections.ArrayList list;
		public MonthSpecificationCollection() { list=System.Collections.ArrayList.Synchronized(new System.Collections.ArrayList()); }
		
		public int Add(MonthSpecification value) { return list.Add(value); }
		int System.Collections.IList.Add(object value) { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.Add must be a MonthSpecification"); return list.Add((MonthSpecification)value); }
		public void Clear() { list.Clear(); }
		public bool Contains(MonthSpecification value) { return list.Contains(value); }
		bool System.Collections.IList.Contains(object value) { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.Contains must be a MonthSpecification"); return list.Contains((MonthSpecification)value); }
		public int IndexOf(MonthSpecification value) { return list.IndexOf(value); }
		int System.Collections.IList.IndexOf(object value) { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.IndexOf must be a MonthSpecification"); return list.IndexOf((MonthSpecification)value); }
		public void Insert(int index, MonthSpecification value) { list.Insert(index,value); }
		void System.Collections.IList.Insert(int index, object value) { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.Insert must be a MonthSpecification"); list.Insert(index,(MonthSpecification)value); }
		public bool IsFixedSize { get { return list.IsFixedSize; } }
		public bool IsReadOnly { get { return list.IsReadOnly; } }
		public void Remove(MonthSpecification value) { list.Remove(value); }
		void System.Collections.IList.Remove(object value) { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.Remove must be a MonthSpecification"); list.Remove((MonthSpecification)value); }
		public void RemoveAt(int index) { list.RemoveAt(index); }
		public MonthSpecification this[int index] { get { return (MonthSpecification)list[index]; } set { list[index]=value; } }
		object System.Collections.IList.this[int index] { get { return list[index]; } set { if (!(value is MonthSpecification)) throw new ArgumentException("Argument to MonthSpecificationCollection.Item {set} must be a MonthSpecification"); list[index]=(MonthSpecification)value; } }
		public void CopyTo(Array array, int index) { list.CopyTo(array,index); }
		public int Count { get { return list.Count; } }
		public bool IsSynchronized { get { return list.IsSynchronized; } }
		public object SyncRoot { get { return list.SyncRoot; } }
		public System.Collections.IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}
}
