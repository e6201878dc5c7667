/*
 * A serializable pair of a condition code and its count, set once in the constructor and exposed
 * read-only.
 */
using System;

namespace WelmeVio.BA.Statistics
{
	[Serializable]
	public class ConditionStats
	{
		private string code;
		private int count;

		public ConditionStats(string code, int count)
		{
			this.code = code;
			this.count = count;
		}

		public string Code
		{
			get { return code; }
		}

		public int Count
		{
			get { return count; }
		}
	}
}
