using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.RefCountManager
{
    /// <summary>
    /// Counts the users of things known by a Guid (such as mounted snapshots) across the
    /// program's processes: each change is saved to the class's settings section, and the count
    /// is read from it first.
    /// </summary>
    [Serializable]
    public abstract class GuidRefCountManager<T> : SettingsBase where T : GuidRefCountManager<T>, new()
    {
        [NonSetting]
        private static readonly object instanceLock = new object();
        [NonSetting]
        private static T instance;

        /// <summary>The Guids counted, with their counts at the same index.</summary>
        [Setting]
        private string[] guids = new string[0];
        [Setting]
        private int[] counts = new int[0];

        protected GuidRefCountManager()
        {
        }

        protected GuidRefCountManager(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public static T Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new T();
                    return instance;
                }
            }
        }

        /// <summary>Adds a user of the Guid; returns how many there are now.</summary>
        public int IncrementRefCount(Guid guid)
        {
            return ChangeRefCount(guid, 1);
        }

        /// <summary>Takes away a user of the Guid, never below none; returns how many are left.</summary>
        public int DecrementRefCount(Guid guid)
        {
            return ChangeRefCount(guid, -1);
        }

        private int ChangeRefCount(Guid guid, int change)
        {
            lock (instanceLock)
            {
                LoadSettings();
                Dictionary<string, int> table = new Dictionary<string, int>();
                for (int i = 0; i < Math.Min(guids.Length, counts.Length); i++)
                    table[guids[i]] = counts[i];

                string key = guid.ToString();
                int count;
                table.TryGetValue(key, out count);
                count = Math.Max(0, count + change);
                if (count == 0)
                    table.Remove(key);
                else
                    table[key] = count;

                guids = new string[table.Count];
                counts = new int[table.Count];
                table.Keys.CopyTo(guids, 0);
                table.Values.CopyTo(counts, 0);
                SaveSettings();
                return count;
            }
        }
    }
}
