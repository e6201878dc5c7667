/*
 * Abstract rule over integer items: Contains tests membership and GetNext finds the next member
 * after item, both relative to a start value.
 */
using System;

namespace WelmeVio.Scheduling.Flexible.Specification.Selections
{
	[Serializable]
	public abstract class Selection
	{
		protected Selection()
		{
		}
		public abstract bool Contains(int item, int start);
		public abstract override string ToString();
		public abstract int GetNext(int item, int start);
	}
}
