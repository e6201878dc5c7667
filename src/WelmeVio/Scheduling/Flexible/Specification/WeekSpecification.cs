/*
 * Abstract base for week-based date specifications, adding nothing to DateSpecification.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible.Specification
{
	[Serializable]
	public abstract class WeekSpecification : DateSpecification
	{
		protected WeekSpecification() : base()
		{
		}
	}
}
