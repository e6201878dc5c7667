using System;

namespace WelmeVio.Scheduling.Flexible.Specification {
	/// <summary>
	/// abstract class for all numbers between 0-59 inclusive
	/// </summary>
	[Serializable()]
	public abstract class MinuteSpecification : TimeSpecification {
		/// <summary>
		/// constructor
		/// </summary>
		protected MinuteSpecification() {
		}
	}
}
