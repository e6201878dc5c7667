/*
 * Holds a list of per-endpoint rate limit entries loaded as app config settings, and uses them to
 * rewrite the GET and PUT requests-per-second limits of a CloudLimiterSettings.
 * UpdateLimiterSettings picks one entry through GetEntry. It first tries to match the destination
 * URL and then falls back to an entry with an empty service URL. It replaces each limit that lies
 * inside that entry's condition range. The static Equals compares two configurations as unordered
 * sets of entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Cloud
{
    [ClassSetting(section: ClassSectionType.AppConfig)]
    [Serializable]
    public class CloudLimiterConfig : SettingsBase
    {
        [Setting]
        private CloudLimiterConfigEntry[] _entries;

        public CloudLimiterConfig() { }

        public CloudLimiterConfig(IEnumerable<CloudLimiterConfigEntry> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            _entries = collection.ToArray();
        }

        public CloudLimiterConfig(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public CloudLimiterConfigEntry[] Entries
        {
            get { return _entries; }
            set { _entries = value; }
        }

        /// <summary>
        /// False when Entries is null or empty; true as soon as any single entry allows override.
        /// </summary>
        public bool AllowOverride => _entries?.Any(e => e.AllowOverride) == true;

        public bool IncludeUserDefined => _entries?.Any(e => e.IncludeUserDefined) == true;

        /// <summary>
        /// Updates the specified limiter settings to the specified destination endpoint's values.
        /// </summary>
        /// <param name="destinationUrl">Destination URL ('http[s]://ENDPOINT.DOMAIN'). Use null, or empty string for searching a "default" entry.</param>
        /// <param name="limiterSettings">Settings to override.</param>
        /// <param name="allEntries">Set to true to add included entries not marked 'AllowOverride'.</param>
        public bool UpdateLimiterSettings(string destinationUrl, CloudLimiterSettings limiterSettings, bool allEntries)
        {
            if (Entries == null || Entries.Length == 0)
                return false;

            var entry = GetEntry(destinationUrl, allEntries);
            // If no entry is found, let's search for a "default" entry ...
            if (entry == null && !string.IsNullOrEmpty(destinationUrl))
                entry = GetEntry(string.Empty, allEntries);

            bool updateOccurred = false;
            if (entry != null)
            {
                // Each limit is checked and replaced on its own, and only when it lies in the
                // inclusive range [ConditionAtLeast, ConditionAtMost]. For example, with range 0
                // to unbounded and MaxRps 100, limits 50/-1 become 100/-1 and the method returns
                // true.
                if (limiterSettings.MaxGetRequestsPerSecond >= entry.ConditionAtLeast && limiterSettings.MaxGetRequestsPerSecond <= entry.ConditionAtMost)
                {
                    limiterSettings.MaxGetRequestsPerSecond = entry.MaxRps;
                    updateOccurred = true;
                }
                if (limiterSettings.MaxPutRequestsPerSecond >= entry.ConditionAtLeast && limiterSettings.MaxPutRequestsPerSecond <= entry.ConditionAtMost)
                {
                    limiterSettings.MaxPutRequestsPerSecond = entry.MaxRps;
                    updateOccurred = true;
                }
            }
            return updateOccurred;

        }
        private CloudLimiterConfigEntry GetEntry(string destinationUrl, bool allEntries)
        {
            bool isDefaultEntrySearch = string.IsNullOrEmpty(destinationUrl);

            CloudLimiterConfigEntry entry = null;
            // An entry qualifies only if it is of the same kind as the search (default versus
            // URL). Unless allEntries is set, it must also allow override. A URL entry matches
            // when its ServiceUrl occurs anywhere in destinationUrl, ignoring case.
            foreach (var curEntry in Entries)
            {
                if (isDefaultEntrySearch == curEntry.IsServiceUrlDefault)
                {
                    if (allEntries || curEntry.AllowOverride)
                    {
                        if (isDefaultEntrySearch || destinationUrl.IndexOf(curEntry.ServiceUrl, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            entry = curEntry;
                            // With allEntries, a matching AllowOverride entry lets the scan go on
                            // so a later match replaces it, while a match without AllowOverride
                            // ends the scan. For example, entry A ("alpha", override) followed by
                            // B ("beta", no override), against a destination containing both,
                            // yields B. Without allEntries the first match wins.
                            if (!allEntries || !curEntry.AllowOverride)
                                break;
                        }
                    }
                }
            }
            return entry;
        }

        public static bool Equals(CloudLimiterConfig left, CloudLimiterConfig right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }
            // A null entry array counts as empty, and order and duplicates are ignored. Entries
            // are matched through CloudLimiterConfigEntry's Equals and GetHashCode.
            HashSet<CloudLimiterConfigEntry> leftSet = new HashSet<CloudLimiterConfigEntry>(left.Entries ?? Enumerable.Empty<CloudLimiterConfigEntry>());
            HashSet<CloudLimiterConfigEntry> rightSet = new HashSet<CloudLimiterConfigEntry>(right.Entries ?? Enumerable.Empty<CloudLimiterConfigEntry>());
            return leftSet.SetEquals(rightSet);
        }
    }
}
