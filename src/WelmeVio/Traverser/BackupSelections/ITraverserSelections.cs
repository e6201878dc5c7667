using System.Collections.Generic;

namespace WelmeVio.Traverser.BackupSelections
{
	/// <summary>
	/// Selections as the user made them, with string paths.
	/// </summary>
	public interface ITraverserSelections : IEnumerable<ITraverserSelection>
	{
	}
}
