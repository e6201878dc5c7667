/*
 * Holds an engine's capabilities for code that constructs backup schemes.
 */
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemess
{
	public class BackupSchemeConstructionContext
	{
		public EngineCapabilities EngineCapabilities { set; get; }
	}
}
