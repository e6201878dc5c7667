using System;
using System.Collections.Generic;

namespace WelmeVio.Cloud
{
	internal static class EnumerableChunkExtensions
	{
		/// <summary>
		/// The items in batches of at most size items, in order (the last batch may be shorter).
		/// </summary>
		public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
		{
			if (size < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(size));
			}

			var batch = new List<T>(size);
			foreach (var item in source)
			{
				batch.Add(item);
				if (batch.Count == size)
				{
					yield return batch.ToArray();
					batch.Clear();
				}
			}
			if (batch.Count > 0)
			{
				yield return batch.ToArray();
			}
		}
	}
}
