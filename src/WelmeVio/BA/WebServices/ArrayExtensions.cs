using System;
using System.Collections.Generic;

namespace WelmeVio.BA.WebServices
{
	public static class ArrayExtensions
	{
		/// <summary>Every element of the array under the key made from its index and itself.</summary>
		public static IDictionary<K, V> ToDictionary<K, V>(this V[] values, Func<int, V, K> key)
		{
			var result = new Dictionary<K, V>();
			for (int i = 0; i < values.Length; i++)
			{
				result[key(i, values[i])] = values[i];
			}
			return result;
		}
	}
}
