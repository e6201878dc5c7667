/*
 * Carries one settable chunk hash as the payload of an event argument.
 */
using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories
{
	public class ChunkSynchronisedEventArgs
	{
		public ChunkHash ChunkHash { get; set; }
	}
}
