using WelmeVio.Encryption;

namespace WelmeVio.Replicator
{
	/// <summary>
	/// Defines which hash that should be stored in the catalogue entry for a file
	/// </summary>
	public class CopyFileResult
	{
		/// <summary>
		/// A new result means nothing was copied: Hash.Empty and zero bytes, so neither value is
		/// ever null.
		/// </summary>
		public CopyFileResult()
		{
			_copiedDataHash = Hash.Empty;
			CopiedBytes = 0ul;
		}

		private Hash _copiedDataHash;

		/// <summary>
		/// The data hash that should be stored in the catalogue entry for this file
		/// </summary>
		/// <remarks>
		/// null will be coerced to Hash.Empty
		/// </remarks>
		public Hash CopiedDataHash
		{
			get { return _copiedDataHash; }
			// Coercing here keeps readers of CopiedDataHash from needing null checks.
			set { _copiedDataHash = value ?? Hash.Empty; }
		}

		/// <summary>
		/// The amount of bytes that was copied as a result of running a copy operation
		/// </summary>
		public ulong CopiedBytes { get; set; }
	}
}
