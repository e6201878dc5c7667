using System;

namespace WelmeVio.Scheduling.Flexible.Specification {
	/// <summary>
	/// abstract class for all numbers between 1-31 inclusive
	/// </summary>
	[Serializable()]
	public abstract class DaySpecification : DateSpecification {
		/// <summary>
		/// constructor
		/// </summary>
		protected DaySpecification() {
		}
	}
}
