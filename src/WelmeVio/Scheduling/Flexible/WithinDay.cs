using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// the base class for describing a time-based recurrence that yields times within a day
	/// </summary>
	[Serializable()]
	public abstract class WithinDay : TimeRecurrence {
		/// <summary>
		/// constructor
		/// </summary>
		protected WithinDay() {
		}
	}
}
