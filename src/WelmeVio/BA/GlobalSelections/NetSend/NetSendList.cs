/*
 * Keeps the process-wide list of net send addresses in static fields that StaticSettings loads and
 * saves, with the same design as GlobalEmailList. The static constructor loads the stored state,
 * and Init makes sure the list is not null. Add, Set and Remove save and then ask the daemon proxy
 * to refresh. Unlike the mail list, the lookups skip null entries, and there is no getter that
 * creates the list on demand.
 */
using System;
using System.Collections;

namespace WelmeVio.BA.GlobalSelections.NetSend
{
	[Serializable()]
	public class NetSendList
	{
		[WelmeVio.Settings.StaticSetting]
		private static ArrayList netSendAddresses;
		[WelmeVio.Settings.StaticSetting]
		private static int nextKey;

		[WelmeVio.Settings.NonSetting]
		private static NetSendList instance;
        [WelmeVio.Settings.NonSetting]
        static private Random random;

        private NetSendList() { }

        static NetSendList()
        {
            // Random is created before Init so keys can be produced as soon as the type is ready.
            random = new Random();
            Init();
        }

        public static void Init()
        {
            WelmeVio.Settings.StaticSettings.Load(typeof(NetSendList));
            // A missing or empty stored list restarts key numbering at 0.
            if (netSendAddresses == null || netSendAddresses.Count == 0)
            {
                netSendAddresses = new ArrayList();
                nextKey = 0;
            }
        }

        public BANetSendAddress[] Addresses
        {
            // Returns a copied array; the stored list stays unchanged.
            get { return (BANetSendAddress[])netSendAddresses.ToArray(typeof(BANetSendAddress)); }
        }

		public static NetSendList Instance
		{
			get
			{
				if (NetSendList.instance == null)
				{
					NetSendList.instance = new NetSendList();
				}
				return NetSendList.instance;
			}
		}

        public ArrayList List
        {
            // Returns the live list; changes made through it are not saved until SaveMe runs.
            get { return netSendAddresses; }
        }

        public BANetSendAddress GetNetSendAddressByKey(String key)
        {
            foreach (BANetSendAddress address in netSendAddresses)
            {
                // Keys are compared exactly with string equality.
                if ((address != null) && (address.Key == key)) { return address; }
            }
            return null;
        }

        public BANetSendAddress GetNetSendAddressByAddress(String address)
        {
            foreach (BANetSendAddress addr in netSendAddresses)
            {
                // The address match is exact and case-sensitive.
                if ((addr != null) && (addr.Address == address)) { return addr; }
            }
            return null;
        }

        public void SaveMe()
        {
            WelmeVio.Settings.StaticSettings.Save(typeof(NetSendList));
            // The settings are saved before the daemon proxy is asked to reload them, so the
            // refresh sees the new state.
            WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance.RefreshStaticSettings();
        }

        internal string GetNextKey()
        {
            // With nextKey at 2 and NextDouble at 0.5, the key is "2.5000"; the counter is
            // persisted only on the next save.
            int k = nextKey; nextKey++;
            string result = k.ToString();
            result = result + "." + ((int)(random.NextDouble() * 10000)).ToString("0000");
            return result;
        }

        public void Add(params BANetSendAddress[] newAddresses)
        {
            foreach (BANetSendAddress newAddress in newAddresses)
            {
                // ArrayList.Remove uses Equals, so the first matching existing entry is dropped
                // before the new addresses are appended at the end.
                netSendAddresses.Remove(newAddress);
            }
            netSendAddresses.AddRange(newAddresses);
            SaveMe();
        }

        public void Set(params BANetSendAddress[] newAddresses)
        {
            netSendAddresses.Clear();
            // Set discards all previous entries before adding the new ones.
            netSendAddresses.AddRange(newAddresses);
            SaveMe();
        }

        public void Remove(params BANetSendAddress[] addressesToRemove)
        {
            foreach (BANetSendAddress addressToRemove in addressesToRemove)
            {
                // Only the first equal element is removed for each argument.
                netSendAddresses.Remove(addressToRemove);
            }
            SaveMe();
        }
	}
}
