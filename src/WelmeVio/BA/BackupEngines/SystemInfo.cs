using System;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// The machine the engine runs on, as the engines size their work from it.
	/// </summary>
	public static class SystemInfo
	{
		public static uint NumberOfProcessors
		{
			get { return (uint)Environment.ProcessorCount; }
		}
	}
}
