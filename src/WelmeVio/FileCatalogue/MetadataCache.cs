/*
 * Keeps an in-memory map from catalogue IDs to their metadata, plus running statistics: the
 * earliest and latest job run time and the distinct job names seen. The repository constructor
 * walks every catalogue ID the repository reports, opens each catalogue to read its metadata with
 * the repository's password prompter, and records it. The job-name and date filters build a new,
 * empty cache and fill it through the two-argument add, so each filtered cache computes its own
 * statistics. Adding only widens the statistics; RefreshStats rebuilds them from scratch.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Traverser;
using WelmeVio.Logging;
using System.Security.Principal;
using System.Security.Cryptography;
using WelmeVio.Data;
using WelmeVio.Encryption;
using WelmeVio.Functional;
using VolumeLabel = System.String;

namespace WelmeVio.FileCatalogue
{
    /// <summary>
    /// Summary description for MetadataCache.
    /// </summary>
    public class MetadataCache
    {
        private MetadataDictionary cacheMetadata;
        private List<string> jobNames = new List<string>();
        /// <summary>
        /// Starts at DateTime.MaxValue so the first added run time always replaces it; an empty
        /// cache reports MaxValue here and MinValue for the maximum.
        /// </summary>
        private DateTime minRunTime = DateTime.MaxValue;
        private DateTime maxRunTime = DateTime.MinValue;
        /// <summary>
        /// Only the repository constructor replaces this null prompter; caches built any other way
        /// read catalogues with no password.
        /// </summary>
        IPasswordPrompter<CatalogueID> passwordPrompter = new NullPasswordPrompter<CatalogueID>();

        // constructors etc
        public MetadataCache(CatalogueRepository fcr)
        {
            this.cacheMetadata = new MetadataDictionary();
            this.passwordPrompter = fcr.PasswordPrompter;
            this.CacheCatalogueMetadata(fcr);
        }

        public MetadataCache(MetadataDictionary dictionary)
        {
            // The clone is stored without calling RefreshStats, so this cache keeps the sentinel
            // run times and an empty job-name list until something is added.
            this.cacheMetadata = dictionary.Clone();
        }

        // summary properties
        public bool IsEmpty {
            get{return this.cacheMetadata.Count <= 0;}
        }

        public int NumberOfCatalogue {
            get {return this.cacheMetadata.Count;}
        }

        // instance properties
        public MetadataDictionary CacheMetadata {
            get {return this.cacheMetadata;}
        }

        public string[] UniqueJobNames {
            get {return this.jobNames.ToArray();}
        }

        public DateTime MinRunTime {get {return this.minRunTime;}}

        public DateTime MaxRunTime {get {return this.maxRunTime;}}

        public MetadataCache() {
            this.cacheMetadata = new MetadataDictionary();
        }

        /// <summary>
        /// Matches job names with exact, case-sensitive string equality.
        /// </summary>
        public MetadataCache GetCacheByJobName(string jobName)
        {
            MetadataCache rtn = new MetadataCache();

            foreach(KeyValuePair<CatalogueID, CatalogueMetadata> kvp in this.cacheMetadata)
            {
                if(kvp.Value.JobName == jobName)
                {
                    rtn.AddMetadataToCache(kvp.Key, kvp.Value);
                }
            }

            return rtn;
        }

        public MetadataCache GetCacheByDate(DateTime date)
        {
            MetadataCache rtn = new MetadataCache();

            foreach(KeyValuePair<CatalogueID, CatalogueMetadata> kvp in this.cacheMetadata)
            {
                // Only the calendar day is compared; a run at 09:00 and one at 23:59 on the same
                // day both match any time on that day.
                if(kvp.Value.JobRunTime.Date == date.Date)
                {
                    rtn.AddMetadataToCache(kvp.Key, kvp.Value);
                }
            }

            return rtn;
        }

        public CatalogueMetadata GetMetadataByID(CatalogueID catID)
        {
            CatalogueMetadata metadata;
            if (this.cacheMetadata.TryGetValue(catID, out metadata))
            {
                return metadata;
            }

            return null;
        }

        /// <summary>
        /// Removing an existing entry first lets a repeated ID be re-read and replaced, but the old
        /// entry's job name and run time stay in the statistics.
        /// </summary>
        internal CatalogueMetadata AddMetadataToCache(CatalogueID catID)
        {
            if(this.cacheMetadata.ContainsKey(catID))
            {
                this.cacheMetadata.Remove(catID);
            }

            // The catalogue is opened only to read its metadata and is disposed as soon as the
            // entry is added.
            using(FileCatalogue fc = new FileCatalogue(catID))
            {
                CatalogueMetadata metadata = fc.GetMetaDataFromCatalogueFile(fc.CatalogueDirectory, this.passwordPrompter);

                this.cacheMetadata.Add(catID, metadata);
                this.UpdateStats(metadata);

                return metadata;
            }
        }

        /// <summary>
        /// Unlike the one-argument overload, this does not remove an existing entry for the ID
        /// first.
        /// </summary>
        internal void AddMetadataToCache(CatalogueID catID, CatalogueMetadata metadata)
        {
            this.cacheMetadata.Add(catID, metadata);
            this.UpdateStats(metadata);
        }

        internal void CacheCatalogueMetadata(CatalogueRepository fcr)
        {
            foreach(CatalogueID cID in fcr.GetAllCatalogueID())
            {
                this.AddMetadataToCache(cID);
            }
        }

        private void RefreshStats()
        {
            this.minRunTime = DateTime.MaxValue;
            this.maxRunTime = DateTime.MinValue;
            this.jobNames.Clear();

            foreach(CatalogueMetadata metadata in this.cacheMetadata.Values)
            {
                this.UpdateStats(metadata);
            }
        }

        private void UpdateStats(CatalogueMetadata md)
        {
            this.UpdateStats(md.JobName, md.JobRunTime);
        }

        /// <summary>
        /// Example: run times 10:00 then 08:00 leave the maximum at 10:00 and the minimum at 08:00;
        /// a job name is listed once however many catalogues share it.
        /// </summary>
        private void UpdateStats(string jobName, DateTime runtime)
        {
            if(this.maxRunTime < runtime)
            {
                this.maxRunTime = runtime;
            }

            if(this.minRunTime > runtime)
            {
                this.minRunTime = runtime;
            }

            if(!this.jobNames.Contains(jobName))
            {
                this.jobNames.Add(jobName);
            }
        }
    }
}
