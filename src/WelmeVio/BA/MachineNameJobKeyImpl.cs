using System;

namespace WelmeVio
{
	/// <summary>
	/// A machine name and job key given as they are, for code that has no engine or catalogue to
	/// take them from.
	/// </summary>
	[Serializable]
	public class MachineNameJobKeyImpl : IMachineNameJobKey
	{
		private readonly string machineName;
		private readonly string jobKey;

		public MachineNameJobKeyImpl(string machineName, string jobKey)
		{
			this.machineName = machineName;
			this.jobKey = jobKey;
		}

		public string MachineName
		{
			get { return machineName; }
		}

		public string JobKey
		{
			get { return jobKey; }
		}
	}
}
