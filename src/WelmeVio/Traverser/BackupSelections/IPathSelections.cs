using System.Collections.Generic;

namespace WelmeVio.Traverser.BackupSelections
{
	/// <summary>
	/// Inclusions and exclusions in the order given; a later selection overrides an earlier one
	/// that contains it.
	/// </summary>
	public interface IPathSelections : IEnumerable<IPathSelection>
	{
	}
}
