using System;

namespace WelmeVio.Functional
{
	/// <summary>
	/// The type with a single value, for results that carry no data (a Task&lt;Unit&gt;, a set kept
	/// as a dictionary of Unit).
	/// </summary>
	[Serializable]
	public sealed class Unit
	{
		public static readonly Unit Instance = new Unit();

		private Unit()
		{
		}
	}
}
