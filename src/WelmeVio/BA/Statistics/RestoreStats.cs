using System;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// What a backup offers to restore, as RestoreSection.GenerateStatistics counts it.
	/// </summary>
	[Serializable]
	public class RestoreStats
	{
		private bool csvEnvironment;
		private int volumesCount;
		private int volumesWithFilesCount;
		private int hyperVCount;
		private int exchangeDBsCount;
		private int exchangeServersCount;
		private int applicationsCount;
		private int sqlDBsCount;
		private int sqlServersCount;
		private bool deDup;

		public RestoreStats(bool csvEnvironment, int volumesCount, int volumesWithFilesCount, int hyperVCount, int exchangeDBsCount, int exchangeServersCount, int applicationsCount, int sqlDBsCount, int sqlServersCount, bool deDup)
		{
			this.csvEnvironment = csvEnvironment;
			this.volumesCount = volumesCount;
			this.volumesWithFilesCount = volumesWithFilesCount;
			this.hyperVCount = hyperVCount;
			this.exchangeDBsCount = exchangeDBsCount;
			this.exchangeServersCount = exchangeServersCount;
			this.applicationsCount = applicationsCount;
			this.sqlDBsCount = sqlDBsCount;
			this.sqlServersCount = sqlServersCount;
			this.deDup = deDup;
		}

		public bool CsvEnvironment
		{
			get { return csvEnvironment; }
		}

		public int VolumesCount
		{
			get { return volumesCount; }
		}

		public int VolumesWithFilesCount
		{
			get { return volumesWithFilesCount; }
		}

		public int HyperVCount
		{
			get { return hyperVCount; }
		}

		public int ExchangeDBsCount
		{
			get { return exchangeDBsCount; }
		}

		public int ExchangeServersCount
		{
			get { return exchangeServersCount; }
		}

		public int ApplicationsCount
		{
			get { return applicationsCount; }
		}

		public int SqlDBsCount
		{
			get { return sqlDBsCount; }
		}

		public int SqlServersCount
		{
			get { return sqlServersCount; }
		}

		public bool DeDup
		{
			get { return deDup; }
		}
	}
}
