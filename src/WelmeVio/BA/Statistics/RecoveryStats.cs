using System;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// How a backup can be recovered, as RecoverySection.GenerateStatistics gives it.
	/// </summary>
	[Serializable]
	public class RecoveryStats
	{
		private readonly bool includeBootFiles;
		private readonly bool createOptical;
		private readonly RecoverySection.HardwareType hardware;
		private readonly bool isUsingNTBackup;

		public RecoveryStats(bool includeBootFiles, bool createOptical, RecoverySection.HardwareType hardware, bool isUsingNTBackup)
		{
			this.includeBootFiles = includeBootFiles;
			this.createOptical = createOptical;
			this.hardware = hardware;
			this.isUsingNTBackup = isUsingNTBackup;
		}

		public bool IncludeBootFiles { get { return includeBootFiles; } }
		public bool CreateOptical { get { return createOptical; } }
		public RecoverySection.HardwareType Hardware { get { return hardware; } }
		public bool IsUsingNTBackup { get { return isUsingNTBackup; } }
	}
}
