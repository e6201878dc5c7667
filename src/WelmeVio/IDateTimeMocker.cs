/*
 * Exposes UtcNow as a property, so the current UTC time comes from whatever implements this
 * interface.
 */
using System;

namespace WelmeVio
{
	public interface IDateTimeMocker
	{
		DateTime UtcNow { get; }
	}
}
