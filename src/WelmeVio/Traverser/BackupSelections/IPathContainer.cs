namespace WelmeVio.Traverser.BackupSelections
{
	/// <summary>
	/// Path container.
	/// </summary>
	public interface IPathContainer
	{
		/// <summary>
		/// Tells whether the given path falls within the selected set.
		/// </summary>
		bool Includes(Path path);
	}

	/// <summary>
	/// This represents an inclusion or exclusion in a backup operation.
	/// This supports string conversion with a relative path as the argument.
	/// </summary>
	public interface IPathSelection
	{
		/// <summary>
		/// False marks an exclusion that overrides a containing inclusion.
		/// </summary>
		bool IsInclude { get;}

		/// <summary>
		/// Holds a relative path that converts to and from a string.
		/// </summary>
		Path Path { get;}

		bool IsDirectory { get; }
	}
}
