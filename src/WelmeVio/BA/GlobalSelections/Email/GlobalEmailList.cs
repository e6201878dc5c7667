/*
 * Keeps the process-wide list of mail recipients in static fields that StaticSettings loads and
 * saves. The static constructor loads the stored state once. Callers reach the list through
 * Instance. Add, Set and Remove change the list, save it and then ask the daemon proxy to refresh.
 * The same persisted counter produces the keys for new BAMailAddress objects.
 */
using System;
using System.Collections;

namespace WelmeVio.BA.GlobalSelections.Email
{
	[Serializable()]
	public class GlobalEmailList
	{
		[WelmeVio.Settings.StaticSetting]
		private static ArrayList mailAddresses;
		[WelmeVio.Settings.StaticSetting]
		private static int nextKey;

		[WelmeVio.Settings.NonSetting]
		private static GlobalEmailList instance;
        [WelmeVio.Settings.NonSetting]
        static private Random random;

        private GlobalEmailList() { }

        /// <summary>
        /// Random is created before Init so it is ready before any key can be requested.
        /// </summary>
        static GlobalEmailList()
        {
            random = new Random();
            Init();
        }

        /// <summary>
        /// If the stored list is missing or empty, the counter is reset to 0, so emptying the list
        /// restarts key numbering.
        /// </summary>
        public static void Init()
        {
            WelmeVio.Settings.StaticSettings.Load(typeof(GlobalEmailList));
            if (MailAddresses == null || MailAddresses.Count == 0)
            {
                MailAddresses = new ArrayList();
                nextKey = 0;
            }
        }

        /// <summary>
        /// The getter creates the list on demand, so callers never get null.
        /// </summary>
        private static ArrayList MailAddresses
        {
            get
            {
                if (GlobalEmailList.mailAddresses == null)
                {
                    GlobalEmailList.mailAddresses = new ArrayList();
                }
                return GlobalEmailList.mailAddresses;
            }
            set { GlobalEmailList.mailAddresses = value; }
        }

        public BAMailAddress[] Addresses
        {
            // Returns a copy, so editing the array leaves the stored list unchanged; ToArray
            // throws if any element cannot be cast to BAMailAddress.
            get { return (BAMailAddress[])MailAddresses.ToArray(typeof(BAMailAddress)); }
        }

		public static GlobalEmailList Instance
		{
			get
			{
				if (GlobalEmailList.instance == null)
				{
					GlobalEmailList.instance = new GlobalEmailList();
				}
				return GlobalEmailList.instance;
			}
		}

        /// <summary>
        /// Returns the live list; changes made through it are not saved until SaveMe is called.
        /// </summary>
        public ArrayList List
        {
            get { return MailAddresses; }
        }

        public BAMailAddress GetBAMailAddressByKey(String key)
        {
            if (MailAddresses == null)
            {
                MailAddresses = new ArrayList();
            }
            foreach (BAMailAddress baMailAddress in MailAddresses)
            {
                if (baMailAddress.Key == key) { return baMailAddress; }
            }
            return null;
        }

        public void CheckAddressValidity()
        {
            bool saveNecessary = false;
            // Null entries are gathered first and removed after the loop, because removing them
            // while the loop is still going through the list would make it throw.
            ArrayList nullArrays = new ArrayList();
            foreach (BAMailAddress baMailAddress in MailAddresses)
            {
                if ((object)baMailAddress == null)
                {
                    nullArrays.Add(baMailAddress);
                    saveNecessary = true;
                }
            }
            foreach (BAMailAddress bad in nullArrays)
            {
                MailAddresses.Remove(bad);
            }
            // The list is saved only when at least one null entry was removed.
            if (saveNecessary)
            {
                this.SaveMe();
            }
        }

        public BAMailAddress GetBAMailAddressByAddress(String emailAddress)
        {
            foreach (BAMailAddress baMailAddress in MailAddresses)
            {
                // This comparison is exact and case-sensitive, unlike Equals.
                if (baMailAddress.EmailAddress == emailAddress) { return baMailAddress; }
            }
            return null;
        }

        public void SaveMe()
        {
            WelmeVio.Settings.StaticSettings.Save(typeof(GlobalEmailList));
            // When there is no proxy instance, only the save happens.
            WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.Instance?.RefreshStaticSettings();
        }

        internal string GetNextKey()
        {
            // With nextKey at 7 and NextDouble at 0.0423, the result is "7.0423". NextDouble is
            // below 1, so the suffix is 0000 to 9999. The counter goes up only in memory until the
            // next save.
            if (nextKey < 0) nextKey = 0;
            int k = nextKey; nextKey++;
            string result = k.ToString();
            result = result + "." + ((int)(random.NextDouble() * 10000)).ToString("0000");
            return result;
        }

        public void Add(params BAMailAddress[] newAddresses)
        {
            foreach (BAMailAddress newAddress in newAddresses)
            {
                // Remove drops the first element that Equals each new address (same address
                // ignoring case, same type), so re-adding replaces an existing entry and moves it
                // to the end.
                MailAddresses.Remove(newAddress);
            }
            MailAddresses.AddRange(newAddresses);
            SaveMe();
        }

        public void Set(params BAMailAddress[] newAddresses)
        {
            // Replaces the whole list and saves it in one call.
            MailAddresses.Clear();
            MailAddresses.AddRange(newAddresses);
            SaveMe();
        }

        public void Remove(params BAMailAddress[] addressesToRemove)
        {
            foreach (BAMailAddress addressToRemove in addressesToRemove)
            {
                // Each call removes only the first equal element.
                MailAddresses.Remove(addressToRemove);
            }
            SaveMe();
        }
	}
}
