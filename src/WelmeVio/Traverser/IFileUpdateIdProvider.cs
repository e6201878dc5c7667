using System;

namespace WelmeVio.Traverser {
	/// <summary>
	/// A facility to retrieve checkpoints (file update IDs) on files; e.g, should
	/// the file change, the checkpoint ID will deviate from a previous value.
	/// </summary>
	public interface IFileUpdateIdProvider : IDisposable {
		/// <summary>
		/// Gets the update identifier of a file.
		/// </summary>
		/// <returns>The update identifier.</returns>
		/// <param name="fileId">File identifier.</param>
		ulong GetUpdateId(ulong fileId);
	}
}
