/*
 * Composite occurrence that holds child occurrences and answers schedule questions by combining
 * them. A date or time is valid if any child accepts it, and the next date or time is the earliest
 * one any child reports. Add and Insert require each child to share the collection's IsDateOnly
 * flag. The other IList members pass straight through to a synchronized ArrayList, and the
 * object-typed IList members reject non-Occurrence values with ArgumentException.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling
{
	[Serializable]
	[ClassSetting( ClassSectionType.NoSection )]
	public class OccurrenceCollection : Occurrence, IList
	{
		/// <summary>
		/// Fixed at construction; it decides which children Add and Insert accept and whether
		/// IsValidTime may be called at all.
		/// </summary>
		[Setting]
		private bool isDateOnly;
		[Setting]
		private ArrayList list;

		public OccurrenceCollection( bool isDateOnly )
			: base( )
		{
			this.isDateOnly = isDateOnly;
			// Each list call goes through the synchronized wrapper, whose SyncRoot is exposed
			// below.
			this.list = ArrayList.Synchronized( new ArrayList( ) );
		}

		public override bool IsDateOnly { get { return this.isDateOnly; } }

		public override bool IsValidDate( DateTime date )
		{
			// An empty collection has no child to accept the date, so the result is false.
			foreach ( Occurrence occurrence in this.list )
			{
				if ( occurrence.IsValidDate( date ) )
					return true;
			}
			return false;
		}

		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			// A date-only collection has no times of day, so asking for one throws
			// InvalidOperationException.
			if ( IsDateOnly )
				throw new System.InvalidOperationException( );
			foreach ( Occurrence occurrence in this.list )
			{
				if ( occurrence.IsValidTime( date, time ) )
					return true;
			}
			return false;
		}

		public override string ToString( )
		{
			StringBuilder sb = new StringBuilder( );
			foreach ( Occurrence occurrence in list )
			{
				// Each child goes on its own line, with a newline also after the last one; an
				// empty collection gives an empty string.
				sb.Append( occurrence.ToString( ) + Environment.NewLine );
			}
			return sb.ToString( );
		}

		public override DateTime GetNextDate( DateTime start )
		{
			// MaxValue marks "nothing found yet" during the minimum search.
			DateTime next = DateTime.MaxValue;
			foreach ( Occurrence occurrence in list )
			{
				DateTime test = occurrence.GetNextDate( start );
				// A child returning MinValue has no next date and is skipped. Example: children
				// answering Mar 3 and Mar 1 leave next at Mar 1.
				if ( test != DateTime.MinValue && this.IsValidDate( test ) && test < next )
				{
					next = test;
				}
			}
			// When nothing is found, the result becomes MinValue, the same "none" signal the
			// children use.
			if ( next == DateTime.MaxValue )
				return DateTime.MinValue;
			return next;
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			TimeSpan next = TimeSpan.MaxValue;
			foreach ( Occurrence occurrence in list )
			{
				TimeSpan test = occurrence.GetNextTime( date, start );
				// This is the same minimum search over times, e.g. children answering 09:00 and
				// 08:30 give 08:30. It calls IsValidTime, which throws on a date-only collection
				// as soon as any child returns a time.
				if ( test != TimeSpan.MinValue && this.IsValidTime( date, test ) && test < next )
				{
					next = test;
				}
			}
			if ( next == TimeSpan.MaxValue )
				return TimeSpan.MinValue;
			return next;
		}

		#region IList
		public virtual int Add( Occurrence value )
		{
			// A child whose IsDateOnly differs from the collection's throws ArgumentException
			// before anything is added.
			if ( value.IsDateOnly != this.IsDateOnly )
				throw new System.ArgumentException( "Invalid IsDateOnly consistency for OccurrenceCollection item Add" );

			return this.list.Add( value );
		}

		int IList.Add( object value )
		{
			if ( ! ( value is Occurrence ) )
				throw new ArgumentException( "Argument to OccurrenceCollection.Add must be a Occurrence" );
			// The value is routed through the typed Add so the IsDateOnly check applies on the
			// IList path too.
			return Add( value as Occurrence );
		}

		public virtual void Clear( )
		{
			this.list.Clear( );
		}

		public virtual bool Contains( Occurrence value )
		{
			return this.list.Contains( value );
		}

		bool IList.Contains( object value )
		{
			if ( ! ( value is Occurrence ) )
				throw new ArgumentException( "Argument to OccurrenceCollection.Contains must be a Occurrence" );
			// After the type check, the search runs on the inner list directly.
			return this.list.Contains( value );
		}

		public virtual int IndexOf( Occurrence value )
		{
			return this.list.IndexOf( value );
		}

		int IList.IndexOf( object value )
		{
			if ( ! ( value is Occurrence ) )
				throw new System.ArgumentException( "Argument to OccurrenceCollection.IndexOf must be a Occurrence" );
			return this.list.IndexOf( value );
		}

		public virtual void Insert( int index, Occurrence value )
		{
			if ( value.IsDateOnly != this.IsDateOnly )
				throw new System.ArgumentException( "Invalid IsDateOnly consistency for OccurrenceCollection item Insert" );

			this.list.Insert( index, value );
		}

		void IList.Insert( int index, object value )
		{
			if ( ! ( value is Occurrence ) )
				throw new System.ArgumentException( "Argument to OccurrenceCollection.Insert must be a Occurrence" );
			// The value is routed through the typed Insert so the IsDateOnly check also applies
			// here.
			Insert( index, value as Occurrence );
		}

		public bool IsFixedSize { get { return this.list.IsFixedSize; } }

		public bool IsReadOnly { get { return this.list.IsReadOnly; } }

		public virtual void Remove( Occurrence value )
		{
			this.list.Remove( value );
		}

		void IList.Remove( object value )
		{
			if ( ! ( value is Occurrence ) )
				throw new System.ArgumentException( "Argument to OccurrenceCollection.Remove must be a Occurrence" );
			this.list.Remove( value );
		}

		public void RemoveAt( int index )
		{
			this.list.RemoveAt( index );
		}

		public virtual Occurrence this[ int index ]
		{
			get { return ( Occurrence ) this.list[ index ]; }
			set { this.list[ index ] = value; }
		}

		object IList.this[ int index ]
		{
			get { return this.list[ index ]; }
			set
			{
				if ( ! ( value is Occurrence ) )
					throw new System.ArgumentException( "Argument to OccurrenceCollection.Item {set} must be a Occurrence" );
				this.list[ index ] = value;
			}
		}

		public void CopyTo( Array array, int index ) { this.list.CopyTo( array, index ); }

		public int Count { get { return this.list.Count; } }

		public bool IsSynchronized { get { return this.list.IsSynchronized; } }

		public object SyncRoot { get { return this.list.SyncRoot; } }

		public IEnumerator GetEnumerator() => this.list.GetEnumerator();

		/// <summary>
		/// This deserialization constructor sets no fields itself and leaves all restoration to the
		/// base constructor.
		/// </summary>
		public OccurrenceCollection( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{ }
		#endregion
	}
}
