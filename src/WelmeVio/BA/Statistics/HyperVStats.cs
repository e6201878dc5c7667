using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// The Hyper-V guests a backup held, as HyperVSection.GenerateStats gives them.
	/// </summary>
	[Serializable]
	public class HyperVStats
	{
		private readonly HyperVSection.GuestInfo[] guestInfos;

		public HyperVStats(IEnumerable<HyperVSection.GuestInfo> guestInfos)
		{
			this.guestInfos = (guestInfos ?? Enumerable.Empty<HyperVSection.GuestInfo>()).ToArray();
		}

		public IEnumerable<HyperVSection.GuestInfo> GuestInfos
		{
			get { return guestInfos; }
		}
	}
}
