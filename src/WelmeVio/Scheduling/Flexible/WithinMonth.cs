using System;

namespace WelmeVio.Scheduling.Flexible {
	/// <summary>
	/// the base class for describing a recurrence in dates, within a month
	/// </summary>
	[Serializable()]
	public abstract class WithinMonth : DateRecurrence {
		/// <summary>
		/// constructor
		/// </summary>
		protected WithinMonth() {
		}
	}
}
