/*
 * Keeps one persisted list of BAPrinterAddress entries plus a key counter, both static and loaded
 * through StaticSettings when the type is first used. On that first use it also adds installed
 * printers that are not yet listed. The singleton instance holds no state of its own. Add, Set and
 * Remove each change the static list, save it and ask the daemon proxy to refresh its static
 * settings.
 */
using System;
using System.Drawing.Printing;
using System.Collections;
using WelmeVio.Settings;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Logging;

namespace WelmeVio.BA.GlobalSelections.Printer
{
    /// <summary>
    /// Keeps a track of the global printer list  
    /// </summary>
    [Serializable()]
    public class GlobalPrinterList
    {
        #region properties

        public BAPrinterAddress[] Addresses
        {
            get
            {
                return (BAPrinterAddress[]) printerAddresses.ToArray(typeof(BAPrinterAddress));
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// This class is a singleton so it has a private constructor
        /// Instance is used to get this object
        /// </summary>
        private GlobalPrinterList()
        {
        }

        static GlobalPrinterList()
        {
            // random must exist before Init, because Init can create BAPrinterAddress objects
            // whose constructors call GetNextKey.
            random = new Random();
            Init();
        }
        #endregion

        #region members

        [StaticSetting]
        private static ArrayList printerAddresses;
        [StaticSetting]
        private static int nextKey;

        [NonSetting]
        private static GlobalPrinterList instance;
        [NonSetting]
        private static Random random;
        #endregion       
        
        #region methods

        public static void Init()
        {
            StaticSettings.Load(typeof(GlobalPrinterList));
            // A missing or empty saved list also resets the key counter to 0.
            if (printerAddresses == null || printerAddresses.Count == 0)
            {
                printerAddresses = new ArrayList();
                nextKey = 0;
            }

            UpdateInstalledPrinters();
        }

        /// <summary>
        /// Searches for printers that are installed, but are not currently known to this global
        /// printer list.  Any that are missing are added and saved.
        /// </summary>
        public static void UpdateInstalledPrinters()
        {
            bool hasChanged;
            hasChanged = false;

            PrinterSettings.StringCollection printers = null;
            try
            {
                // If the installed printers cannot be read, the error is logged and the list is
                // left unchanged and unsaved.
                printers = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            }
            catch
            {
                EventLog.LogError(ErrorLevel.Error, "Global settings", "1", "Failed to detect installed Printers");
                return;
            }
            foreach (string printerName in printers)
            {
                bool found = false;
                // Matching uses an exact, case-sensitive comparison of the printer name with each
                // stored address. Printers that are no longer installed are never removed here.
                foreach (BAPrinterAddress baPrinterAddress in printerAddresses)
                {
                    if (printerName == baPrinterAddress.Address)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    hasChanged = true;
                    printerAddresses.Add(new BAPrinterAddress(printerName));
                }
            }

            // Saving happens only when at least one printer was added, so a run that finds nothing
            // new writes nothing.
            if (hasChanged)
            {
                SaveMe();
            }
        }

        /// <summary>
        /// Gets the global printer list
        /// </summary>
        public static GlobalPrinterList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalPrinterList();
                }
                
                return instance;
            }
        }

        /// <summary>
        /// Hands out the live list itself. Changes made through it are not saved until something
        /// calls SaveMe.
        /// </summary>
        public ArrayList List
        {
            get { return printerAddresses; }
        }

        /// <summary>
        /// Both lookups scan in order and return the first match, or null when none matches.
        /// </summary>
        public BAPrinterAddress GetPrinterAddressByKey(string key)
        {
            foreach (BAPrinterAddress baPrinterAddress in printerAddresses)
            {
                if (baPrinterAddress.Key == key)
                {
                    return baPrinterAddress;
                }
            }
            return null;
        }


        public BAPrinterAddress GetPrinterAddressByAddress(string address)
        {
            foreach (BAPrinterAddress baPrinterAddress in printerAddresses)
            {
                if (baPrinterAddress.Address == address)
                {
                    return baPrinterAddress;
                }
            }
            return null;
        }

        public static void SaveMe()
        {
            StaticSettings.Save(typeof(GlobalPrinterList));

            FlexibleBADaemonProxy.Instance.RefreshStaticSettings();
        }

        /// <summary>
        /// Joins the counter to a random four-digit suffix. For example, with nextKey 7 and
        /// NextDouble 0.25 the key is "7.2500" and nextKey becomes 8. The suffix runs from 0000 to
        /// 9999, and the counter persists only when SaveMe runs.
        /// </summary>
        internal string GetNextKey()
        {
            int tempKey = nextKey;
            nextKey++;

            string key = tempKey.ToString();
            key = key + "." + ((int) (random.NextDouble() * 10000.0)).ToString("0000");
            return key;
        }

        /// <summary>
        /// This function adds printer addresses to the global printer list.
        /// </summary>
        public void Add(params BAPrinterAddress[] newAddresses)
        {
            // Remove takes out the first stored entry with an equal address string, so re-adding a
            // known address replaces it instead of duplicating it. Duplicates within newAddresses
            // itself are all still added.
            foreach (BAPrinterAddress baPrinterAddress in newAddresses)
            {
                printerAddresses.Remove(baPrinterAddress);
            }

            printerAddresses.AddRange(RemoveNulls(newAddresses));
            SaveMe();
        }

        public void Set(params BAPrinterAddress[] newAddresses)
        {
            // Replaces the whole list. Null entries are dropped and the key counter is left as it
            // is.
            printerAddresses.Clear();
            printerAddresses.AddRange(RemoveNulls(newAddresses));
            SaveMe();
        }

        /// <summary>
        /// This function removes records from the global printer list if they equal the ones we want removed
        /// </summary>
        public void Remove(params BAPrinterAddress[] addressesToRemove)
        {
            foreach (BAPrinterAddress baPrinterAddress in addressesToRemove)
            {
                // Removes the first entry with an equal address for each argument. The list is
                // saved even when nothing matched.
                printerAddresses.Remove(baPrinterAddress);
            }

            SaveMe();
        }

        private BAPrinterAddress[] RemoveNulls(BAPrinterAddress[] printerAddresses)
        {
            // Copies the non-null entries, in order, into a new array. An empty or all-null input
            // gives an empty array.
            System.Collections.Generic.List<BAPrinterAddress> listWithNull = new System.Collections.Generic.List<BAPrinterAddress>(printerAddresses.Length);
            for (int i = 0; i < printerAddresses.Length; i++)
            {
                if (printerAddresses[i] != null)
                {
                    listWithNull.Add(printerAddresses[i]);
                }
            }
            listWithNull.TrimExcess();
            return listWithNull.ToArray();
        }

        #endregion
    }
}
