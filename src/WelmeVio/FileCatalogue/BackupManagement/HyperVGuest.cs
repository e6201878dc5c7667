/*
 * Serializable holder for a Hyper-V guest's details: guest XML path, name, shielded flag, id,
 * size, virtual disk chains and Exchange data. Disk chains are stored as given by
 * SetVirtualDiskChains; VirtualDisksNotOrdered flattens them, and FindVirtualDiskParentUsingChains
 * looks up a neighbouring entry in them. SetExchangeDetails sets the server name and components
 * together, copying the components into the array that is serialized while the list acts as a
 * non-serialized buffer. The collection getters return empty collections rather than null when
 * nothing has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    [Serializable]
    public class HyperVGuest
    {
        public HyperVGuest()
        {
        }

        /// <summary>
        /// Defaults to an empty string, whereas guestName stays null until it is set.
        /// </summary>
        private string guestXmlFullPath = "";
        public string GuestXmlFullPath
        {
            get
            {
                return guestXmlFullPath;
            }
            set
            {
                guestXmlFullPath = value;
            }
        }

        private string guestName;
        public string GuestName
        {
            set
            {
                guestName = value;
            }
            get
            {
                return guestName;
            }
        }

        private bool isShielded;
        public bool IsShielded
        {
            set
            {
                isShielded = value;
            }
            get
            {
                return isShielded;
            }
        }

        public string UI_GuestName
        {
            get
            {
                // GuestName must be set before this is read. The text after the last backslash is
                // returned, e.g. "HOST01\VmA" gives "VmA" and "HOST01\" gives ""; a name without a
                // backslash is returned whole.
                string displayName = GuestName;
                // Show only the hyper V guest name, not the server name
                int index = displayName.LastIndexOf('\\');
                if (index >= 0 && index + 1 <= displayName.Length)
                {
                    displayName = displayName.Substring(index + 1);
                }
                return displayName;
            }
        }


        private string actualHyperVGuestName;
        private string[] virtualDisks;

        /// <summary>
        /// Set only through SetExchangeDetails; there is no public setter.
        /// </summary>
        private string exchangeServerName;
        public string ExchangeServerName
        {
            get
            {
                return exchangeServerName;
            }
        }

        private string guestID;
        public string GuestID
        {
            get
            {
                return guestID;
            }
            set
            {
                guestID = value;
            }
        }

        private UInt64 guestSize;
        public UInt64 GuestSize
        {
            get { return guestSize; }
            set { guestSize = value; }
        }

        /// <summary>
        /// gets a list of the virtual disks associated with the HyperV machine
        /// </summary>
        /// <value>The virtual disk paths.</value>
        public IEnumerable<string> VirtualDisksNotOrdered
        {
            get
            {
                // Chains are read in stored order and each chain's entries in order; duplicates
                // across chains are kept.
                List<string> disks = new List<string>();
                foreach (string[] chain in VirtualDisksChains)
                {
                    disks.AddRange(chain);
                }
                return disks;
            }
        }

        /// <summary>
        /// Null until SetVirtualDiskChains is called; the getter substitutes an empty array.
        /// </summary>
        private string[][] virtualDisksChains;

        /// <summary>
        /// Gets a list of the virtual disks as a chain. I.E. each chain is a group of parent to child disks.
        /// </summary>
        /// <value>The virtual disk chains.</value>
        public string[][] VirtualDisksChains
        {
            get
            {
                if (virtualDisksChains != null)
                {
                    return virtualDisksChains;
                }

                // A new empty array on each call lets callers iterate without null checks.
                return new string[][] { };
            }
        }

        /// <summary>
        /// This array is the serialized copy of the components; exchangeComponentList is excluded
        /// from serialization.
        /// </summary>
        private ExchangeVssComponent[] exchangeComponents;
        [NonSerialized]
        private List<ExchangeVssComponent> exchangeComponentList = new List<ExchangeVssComponent>();

        public IEnumerable<ExchangeVssComponent> ExchangeComponents
        {
            get
            {
                if (exchangeComponents == null)
                {
                    // A fresh empty list is returned when no Exchange details have been set.
                    return (new List<ExchangeVssComponent>());
                }
                return this.exchangeComponents;

            }

        }

        public void SetVirtualDiskChains(string[][] disksChains)
        {
            // Stores the caller's array reference itself, so later changes to that array show
            // through.
            virtualDisksChains = disksChains;
        }

        public string FindVirtualDiskParentUsingChains(Path child)
        {
            string parentPath = "";

            // Returns the entry that precedes the match when the chain is walked in reverse, i.e.
            // the entry that follows it in stored order. For chain ["a.vhdx", "b.avhdx"], child a
            // gives "b.avhdx" and child b gives "". Chains are not left early, so a later chain's
            // hit overrides an earlier one; no hit gives "".
            foreach (string[] chain in VirtualDisksChains)
            {
                string previousItem = "";
                foreach (var item in Enumerable.Reverse(chain))
                {
                    // Entries are compared as Path values built with FromString, not as raw
                    // strings.
                    if (child == Path.FromString(item))
                    {
                        if (String.IsNullOrEmpty(previousItem))
                        {
                            break; // don't know the parent
                        }
                        else
                        {
                            parentPath = previousItem;
                            break;
                        }
                    }
                    previousItem = item;
                }
            }

            return parentPath;
        }

        public void SetExchangeDetails(string exchangeServerName, IEnumerable<ExchangeVssComponent> exchangeComponents)
        {
            this.exchangeServerName = exchangeServerName;
            // The list is cleared and refilled, then copied to a new array, so changing the list
            // later does not alter the stored components.
            exchangeComponentList.Clear();
            exchangeComponentList.AddRange(exchangeComponents);
            this.exchangeComponents = exchangeComponentList.ToArray();
        }
    }
}
