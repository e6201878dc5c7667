/*
 * Holds the options for restoring one path: whether to try it now, defer it to reboot, restore
 * only when the path is absent, tolerate a failed restore, and whether the path is a registry
 * file. The fields are set only by the constructors and are exposed through read-only properties.
 */
using WelmeVio.Traverser;
using WelmeVio.Encryption;
using System.Security.Cryptography;

namespace WelmeVio.Replicator
{
	public class RestoreAction
	{
		public RestoreAction(Path restorePath, bool tryRestoreImmediate, bool restoreAtReboot, bool restoreIfNotThere, bool ignoreIfCantRestore, bool isRegistryFile)
		{
			this.restorePath = restorePath;
			this.tryRestoreImmediate = tryRestoreImmediate;
			this.restoreAtReboot = restoreAtReboot;
			this.restoreIfNotThere = restoreIfNotThere;
			this.ignoreIfCantRestore = ignoreIfCantRestore;
			this.isRegistryFile = isRegistryFile;
		}
		/// <summary>
		/// Defaults to an immediate attempt with every other option off, so a failure is not
		/// ignored.
		/// </summary>
		public RestoreAction(Path restorePath) : this(restorePath, true, false, false, false, false)
		{

		}
		public Path RestorePath { get { return restorePath; } }
		public bool TryRestoreImmediate { get { return tryRestoreImmediate; } }
		public bool RestoreAtReboot { get { return restoreAtReboot; } }
		public bool RestoreIfNotThere { get { return restoreIfNotThere; } }
		public bool IgnoreIfCantRestore { get { return ignoreIfCantRestore; } }
		public bool IsRegistryFile { get { return isRegistryFile; } }
		private Path restorePath;
		private bool tryRestoreImmediate;
		private bool restoreAtReboot;
		private bool restoreIfNotThere;
		private bool ignoreIfCantRestore;
		private bool isRegistryFile;
	}
}
