using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// the base class for describing a recurrence in dates, within a year
	/// </summary>
	[Serializable()]
	public abstract class WithinYear : DateRecurrence {
		/// <summary>
		/// constructor
		/// </summary>
		protected WithinYear() {
		}
	}
}
