using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple.DateBased
{
	/// <summary>
	/// The dates of a schedule shared out over a pool of slots that take turns. The rotation
	/// moves on to the next slot at each date of the rotation rule from startDate on: a schedule
	/// date belongs to slot (number of rotation dates from startDate up to, not including, that
	/// date) modulo the pool size, and this occurrence keeps the dates of one slot. When the
	/// rotation rule is the schedule itself, every run goes to the next slot.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.NoSection)]
	public class CycleRotatingOccurrence : Occurrence
	{
		[Setting] private Occurrence schedule;
		[Setting] private Occurrence rotation;
		[Setting] private DateTime startDate;
		[Setting] private int poolSize;
		[Setting] private int slot;

		public CycleRotatingOccurrence( Occurrence schedule, Occurrence rotation, DateTime startDate, int poolSize, int slot )
		{
			this.schedule = schedule;
			this.rotation = rotation;
			this.startDate = startDate.Date;
			this.poolSize = poolSize;
			this.slot = slot;
		}

		public CycleRotatingOccurrence( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
		}

		public DateTime StartDate
		{
			get { return startDate; }
		}

		public int PoolSize
		{
			get { return poolSize; }
		}

		public int Slot
		{
			get { return slot; }
		}

		public override bool IsDateOnly
		{
			get { return true; }
		}

		public override bool IsValidDate( DateTime date )
		{
			if ( date.Date < startDate || !schedule.IsValidDate( date ) )
				return false;

			if ( poolSize <= 1 )
				return true;

			return RotationsBefore( date.Date ) % poolSize == slot % poolSize;
		}

		/// <summary>
		/// The search starts the day after start, so start itself is never returned; it looks
		/// only at the schedule's dates.
		/// </summary>
		public override DateTime GetNextDate( DateTime start )
		{
			DateTime date = start;
			while ( true )
			{
				date = schedule.GetNextDate( date );
				if ( date == DateTime.MinValue || IsValidDate( date ) )
					return date;
			}
		}

		private int RotationsBefore( DateTime date )
		{
			int count = 0;
			DateTime rotationDate = rotation.IsValidDate( startDate ) ? startDate : rotation.GetNextDate( startDate );
			while ( rotationDate != DateTime.MinValue && rotationDate < date )
			{
				count++;
				rotationDate = rotation.GetNextDate( rotationDate );
			}
			return count;
		}

		/// <summary>
		/// This rule has dates only; callers must check IsDateOnly before asking for times.
		/// </summary>
		public override bool IsValidTime( DateTime date, TimeSpan time )
		{
			throw new InvalidOperationException();
		}

		public override TimeSpan GetNextTime( DateTime date, TimeSpan start )
		{
			throw new InvalidOperationException();
		}

		public override string ToString()
		{
			return string.Format( "Slot {0} of {1}, taking turns from {2:d} at [{3}], on {4}",
								  slot + 1, poolSize, startDate, rotation, schedule );
		}
	}
}
