namespace WelmeVio.FileCatalogue
{
	/// <summary>
	/// Marks a traverser that walks a backup to restore from it (a catalogue) rather than a live
	/// file system.
	/// </summary>
	public interface ITraverserDoingRestore
	{
	}
}
