/*
 * Records the protector filters one path-protection step added, updated or removed, and flattens
 * many such records into combined added and updated lists.
 */
using System.Collections.Generic;
using System.Linq;
using ProtectorWrapper;

namespace WelmeVio.BA.CryptoSafeGuard
{
	public class ProtectPathResultCollection
	{
		private readonly List<ProtectPathResult> results = new List<ProtectPathResult>();

		public void AddProtectPathResult(ProtectPathResult result) { results.Add(result); }

		/// <summary>
		/// True once any result is stored, even one whose filter lists are all empty.
		/// </summary>
		public bool Any()
		{ return results.Any(); }

		/// <summary>
		/// Each read builds a new list, concatenating results in insertion order; duplicates stay.
		/// </summary>
		public List<ProtectorFilter> AddedFilters =>
			results
				.SelectMany(r => r.AddedFilters)
				.ToList();

		public List<ProtectorFilter> UpdatedFilters =>
			results
				.SelectMany(r => r.UpdatedFilters)
				.ToList();
	}

	public class ProtectPathResult
	{
		public List<ProtectorFilter> AddedFilters { get; } = new List<ProtectorFilter>();

		public List<ProtectorFilter> UpdatedFilters { get; } = new List<ProtectorFilter>();

		public List<ProtectorFilter> RemovedFilters { get; } = new List<ProtectorFilter>();

		public bool FiltersChanged =>
			AddedFilters.Any() || UpdatedFilters.Any() || RemovedFilters.Any();
	}
}
