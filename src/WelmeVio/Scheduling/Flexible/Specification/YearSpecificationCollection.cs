/*
 * Holds a list of year specifications inside an object that is itself a YearSpecification, and
 * exposes the list through IList. Typed public members forward straight to a synchronized
 * ArrayList. The explicit IList members first check that the argument is a YearSpecification and
 * throw ArgumentException otherwise.
 */
using System;
using System.Collections;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public class YearSpecificationCollection : YearSpecification, IList
	{
		/// <summary>
		/// ArrayList.Synchronized wrapper created in the constructor. Single calls lock SyncRoot,
		/// but enumeration and multi-step sequences need the caller to lock SyncRoot.
		/// </summary>
		private ArrayList list;

		public YearSpecificationCollection()
		{
			ArrayList primaryList = new ArrayList();
			list = ArrayList.Synchronized(primaryList);
		}

		#region IList Members
		/// <summary>
		/// The typed overload accepts null, since ArrayList stores null; the IList overload rejects
		/// null because the is test is false for it.
		/// </summary>
		public int Add(YearSpecification value) => list.Add(value);
		int IList.Add(object value) =>
			(value is YearSpecification)
				? this.list.Add((YearSpecification) value)
				: throw new ArgumentException( "Argument to YearSelectionCollection.Add must be a YearSelection" );

		/// summary>
		/// Remove all objects in the list.
		/// </summary>
		public void Clear() { this.list.Clear();}

		/// <summary>
		/// Matching uses the elements' Equals, which is reference equality unless YearSpecification
		/// overrides it.
		/// </summary>
		public bool Contains(YearSpecification value) { return this.list.Contains(value);}
		bool IList.Contains(object value) => (value is YearSpecification) ? this.list.Contains((YearSpecification) value) : throw new ArgumentException( "Argument to YearSelectionCollection.Contains must be a YearSelection" );

		public int IndexOf(YearSpecification value) => this.list.IndexOf(value);
		int IList.IndexOf(object value) =>
			(value is YearSpecification)
				? this.list.IndexOf((YearSpecification) value)
				: throw new ArgumentException( "Argument to YearSelectionCollection.IndexOf must be a YearSelection" );
		public void Insert(int index, YearSpecification value)
		{
			this.list.Insert(index, value);
		}
		void IList.Insert(int index, object value) {
			if (value is YearSpecification) {
				this.list.Insert(index, (YearSpecification) value);
			}
			else{
				throw new ArgumentException( "Argument to YearSelectionCollection.Insert must be a YearSelection" );
			}
		}


		#region IList Fields
		public bool IsFixedSize { get { return this.list.IsFixedSize;}}
		public bool IsReadOnly { get { return this.list.IsReadOnly;}}
		#endregion

		/// <summary>
		/// Removes only the first matching entry; a value not in the list is ignored.
		/// </summary>
		public void Remove(YearSpecification value) {  this.list.Remove(value);}
		void IList.Remove(object value) {
			if (value is YearSpecification) {
				this.list.Remove((YearSpecification) value);
			}
			else throw new ArgumentException( "Argument to YearSelectionCollection.Remove must be a YearSelection" );
		}

		public void RemoveAt(int index) { this.list.RemoveAt(index);}

		/// <summary>
		/// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		public YearSpecification this[int index] { get { return (YearSpecification)list[index];} set { list[index] = value;}}
		object IList.this[int index] {
			get { return this.list[index]; }
			set {
				if (value is YearSpecification) {
					this.list[index] = (YearSpecification) value;
				}
				else{
					throw new ArgumentException( "Argument to YearSelectionCollection.Item {set} must be a YearSelection" );
				}
			}
		}

		#endregion


		#region ICollection Members
		/// <summary>
		/// Forwards to ArrayList.CopyTo, so the target array's element type must accept
		/// YearSpecification.
		/// </summary>
		public void CopyTo(Array array, int index) { this.list.CopyTo(array,index);}

		#region ICollection Fields
		public int Count { get { return this.list.Count;}}
		public bool IsSynchronized { get { return this.list.IsSynchronized;}}
		public object SyncRoot { get { return this.list.SyncRoot;}}
		#endregion

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() { return this.list.GetEnumerator();}
		#endregion
	}
}
