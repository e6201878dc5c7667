using System.Management;

namespace WelmeVio.HyperV
{
	/// <summary>
	/// Hyper-V host operations on guests, through the virtualization WMI namespace. Partial, so
	/// the other guest operations can join it in files of their own.
	/// </summary>
	public static partial class HyperVHelper
	{
		private const string VirtualizationScope = @"root\virtualization\v2";

		/// <summary>
		/// Whether the guest (by its id) asks for shielding: its security settings carry
		/// ShieldingRequested.
		/// </summary>
		public static bool IsShielded(string guestId)
		{
			string query = "SELECT ShieldingRequested FROM Msvm_SecuritySettingData WHERE InstanceID LIKE '%" + guestId.Replace("'", "''") + "%'";
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(VirtualizationScope), new ObjectQuery(query)))
			{
				foreach (ManagementBaseObject settings in searcher.Get())
				{
					if (settings["ShieldingRequested"] is bool requested && requested)
						return true;
				}
			}
			return false;
		}
	}
}
