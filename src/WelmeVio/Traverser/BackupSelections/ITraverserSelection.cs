namespace WelmeVio.Traverser.BackupSelections
{
	/// <summary>
	/// This represents an inclusion or exclusion in a backup operation.
	/// The path must be relative.
	/// </summary>
	public interface ITraverserSelection
	{
		/// <summary>
		/// Implementations keep the path relative, as the summary states.
		/// </summary>
		bool IsInclude { get; }
		bool IsDirectory { get; }
		string Path { get; }
	}
}
