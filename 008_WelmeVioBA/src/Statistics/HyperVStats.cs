using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.Statistics
{
	/// <summary>
	/// The Hyper-V guests a backup held, as HyperVSection.GenerateStats counts them.
	/// </summary>
	[Serializable]
	public class HyperVStats
	{
		private int guestsCount;
		private ulong guestsSize;
		private int granularRestoreCount;
		private int rapidVMRecoveryCount;
		private int shieldedCount;

		public HyperVStats(IEnumerable<HyperVSection.GuestInfo> guestInfos)
		{
			HyperVSection.GuestInfo[] guests = (guestInfos ?? Enumerable.Empty<HyperVSection.GuestInfo>()).ToArray();
			this.guestsCount = guests.Length;
			this.guestsSize = guests.Aggregate(0UL, (sum, guest) => sum + guest.GuestSize);
			this.granularRestoreCount = guests.Count(guest => guest.GranularRestoreAvailable);
			this.rapidVMRecoveryCount = guests.Count(guest => guest.RapidVMRecoveryAvailabe);
			this.shieldedCount = guests.Count(guest => guest.IsShielded);
		}

		public int GuestsCount
		{
			get { return guestsCount; }
		}

		public ulong GuestsSize
		{
			get { return guestsSize; }
		}

		public int GranularRestoreCount
		{
			get { return granularRestoreCount; }
		}

		public int RapidVMRecoveryCount
		{
			get { return rapidVMRecoveryCount; }
		}

		public int ShieldedCount
		{
			get { return shieldedCount; }
		}
	}
}
