/*
 * Keeps the history of finished backup job runs. One process-wide instance holds a newest-first
 * list of ExecutionKey values, read from the saved summary sections. It also holds two caches that
 * map keys to full BackupJobExecution objects and to BackupJobExecutionSummary objects. New runs
 * come in through RegisterNewHistoricalExecution, which puts the key at the front, caches the run
 * and saves its summary. Readers pick keys with GetLatestExecutionKeys and resolve them through
 * FetchExecution or FetchExecutionSummary, which build an object on a miss and may cache it.
 * Pruning code snapshots the keys, selects old runs and drops them from memory and from the HTML
 * report cache.
 */
namespace WelmeVio.BA.BackupJobs
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
	using System.IO;
    using System.Linq;
	using System.Runtime.Serialization;
	using WelmeVio.Logging;
	using WelmeVio.Preferences;
	using WelmeVio.Security;
	using WelmeVio.BA.Properties;
	using WelmeVio.BA.BackupReporting;
    using WelmeVio.BA.BackupReporting.ReportCache;
    using WelmeVio.Diagnostics;
    using WelmeVio.Collections;
    using WelmeVio.Settings;

    /// <summary>
    /// The instance is persisted through SettingsBase (see the SaveSettings and LoadSettings calls
    /// below), while the StaticSetting fields are loaded once by the static constructor.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.Global)]
    public class BackupHistory : SettingsBase, IDeserializationCallback, IReportsProvider
    {
        /// <summary>
        /// The single instance, created lazily by GetInstance under staticLock.
        /// </summary>
        [NonSettingAttribute]
        private static BackupHistory StaticInstance;

        [NonSettingAttribute]
        private static readonly Object staticLock = new Object();

        /// <summary>
        /// Per-instance lock that guards executionKeys and both caches in the fetch, add and remove
        /// paths.
        /// </summary>
        [NonSettingAttribute]
        private readonly Object lockMe = new Object();

        /// <summary>
        /// Kept newest first: LoadExecutionKeys sorts and reverses it, and AddExecutionToTable
        /// inserts new keys at index 0.
        /// </summary>
        [NonSettingAttribute]
        private List<ExecutionKey> executionKeys;

        /// <summary>
        /// Moved to the current time by SetUpdatedTime whenever keys are added or reloaded, so
        /// GetUpdatedTime tells callers the table has changed.
        /// </summary>
        [NonSettingAttribute]
        private DateTime updatedTime = DateTimeEx.Now;

        [NonSettingAttribute]
        private Cache executionsCache;

        [NonSettingAttribute]
        private Cache executionSummariesCache;

        [NonSettingAttribute]
        private IHtmlReportCache htmlReportCache;

        /// <summary>
        /// Marked NonSerialized, so a deserialized object starts with false and OnDeserialization
        /// runs the whole of Init. On later calls the flag makes Init return at once.
        /// </summary>
        [NonSerialized, NonSettingAttribute]
        private bool initialized;

        [StaticSetting]
        private static int MaxArchiveSize = 1000000;

        [StaticSetting]
        private static int MaxUnarchivedLogFiles = 500;

        /// <summary>
        /// Becomes true and is saved once SetupSummaries has run, so later starts skip the scan of
        /// saved executions.
        /// </summary>
        [StaticSetting]
        private static bool HasCreatedSummaries = false;
        public static bool ServiceHasCreatedSummaries { get { return HasCreatedSummaries; } }

        /// <summary>
        /// High-water mark for FetchExecutionsForWebLogging: each call returns runs at or after
        /// this time, then moves it to now and saves it.
        /// </summary>
        [Setting]
        private DateTime lastAccessForWebLogging;

        /// <summary> A single point of creation for the html report cache </summary>
        private IHtmlReportCache HtmlReportCache
        {
            get
            {
                // Built on first use rather than in Init, so constructed and deserialized
                // instances both get one.
                if (htmlReportCache == null)
                {
                    htmlReportCache = new HtmlReportCache(this);
                }
                return htmlReportCache;
            }
        }

        #region Serialization and Singleton Retrieval stuff
        #region constructors
        /// <summary>
        /// Runs before the type is first used, so the StaticSetting fields hold their saved values
        /// before any instance calls Init.
        /// </summary>
        static BackupHistory()
        {
            StaticSettings.Load(typeof(BackupHistory));
        }

        /// <summary>
        /// Does not call Init; OnDeserialization does that once the base class has restored its
        /// state.
        /// </summary>
        public BackupHistory(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        // this is private to stop external instantiation
        private BackupHistory() : base()
        {
            // Persisted settings are restored first, then Init builds the caches and loads the
            // keys.
            LoadSettings();
            Init();
        }
        #endregion

        #region GetInstance
        public static BackupHistory GetInstance()
        {
            // The lock makes sure only one instance is built when threads race on the first call.
            lock (staticLock)
            {
                if (StaticInstance == null)
                {
                    StaticInstance = new BackupHistory();
                }
                return StaticInstance;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns every run whose relevant time is at or after lastAccessForWebLogging. Each key
        /// is resolved through FetchExecution, which caches every execution it builds, so this call
        /// fills executionsCache with the whole history.
        /// </summary>
        public List<BackupJobExecution> FetchExecutionsForWebLogging()
        {
            List<BackupJobExecution> result = new List<BackupJobExecution>();

            lock (lockMe)
            {

                foreach (var key in executionKeys)
                {
                    var dj = FetchExecution(key);
                    if (dj != null && dj.BackupReport != null)
                    {
                        // An end time earlier than the start time makes the start time the one
                        // compared. For example, with a mark of 10:00, a run started 10:05 with an
                        // end of 09:00 is included, and a run that ended 09:59 is not.
                        if (dj.BackupReport.EndDateTime < dj.BackupReport.StartDateTime)
                        {
                            if (dj.BackupReport.StartDateTime >= lastAccessForWebLogging) result.Add(dj);
                        }
                        else
                        {
                            if (dj.BackupReport.EndDateTime >= lastAccessForWebLogging) result.Add(dj);
                        }
                    }
                }

                // Advanced and saved while still holding the lock, so the next call only sees runs
                // from now on.
                lastAccessForWebLogging = DateTimeEx.Now;
                SaveSettings();
            }
            return result;
        }
		
		public BackupJobExecution FetchExecution(ExecutionKey executionKey)
		{
            // The one-argument form always caches what it builds.
            return FetchExecution(executionKey, true);
		}
		public BackupJobExecution FetchExecution_Proxy(string executionKey)
		{
			return FetchExecution(new ExecutionKey(executionKey));
		}
        /// <summary>
        /// On a miss, a BackupJobExecution is built from the key string alone. With
        /// addToCacheIfNotFound false, that fresh object is returned without caching, so each such
        /// call builds a new one.
        /// </summary>
        public BackupJobExecution FetchExecution(ExecutionKey executionKey, bool addToCacheIfNotFound)
		{
            lock (lockMe)
            {
                if (!executionsCache.Contains(executionKey))
                {
                    BackupJobExecution record = new BackupJobExecution(executionKey.Key);
                    if (!addToCacheIfNotFound)
                    {
                        return record;
                    }
                    executionsCache.Add(executionKey, record);
                }
                return executionsCache[executionKey] as BackupJobExecution;
            }
		}

        #region BackupJobExecutionSummary
        /// <summary>
        /// Works like FetchExecution but for summaries: it looks the string key up directly, and an
        /// added entry is stored under an ExecutionKey, as the existing comment explains.
        /// </summary>
        public BackupJobExecutionSummary FetchExecutionSummary(string executionKey, bool addToCacheIfNotFound)
		{
			lock(lockMe)
			{
                if(executionKey == null)
                {
                    Console.Out.WriteLine("Null execution key - how can we fetch its summary???");
                }

				if(!executionSummariesCache.Contains(executionKey))
				{
					try
					{
						BackupJobExecutionSummary record = new BackupJobExecutionSummary(executionKey);
                        if (!addToCacheIfNotFound)
                        {
                            return record;
                        }
						// Cached under its ExecutionKey, as AddExecutionToTable caches one, so that removing the
						// run from memory finds it.
						executionSummariesCache.Add(new ExecutionKey(executionKey), record);
					}
					catch(Exception ex)
					{
						// A summary that fails to build is logged and reported as null; every
						// caller in this class skips nulls.
						this.LogDebug("Unable to load execution summary for key " + executionKey, ex.ToString());
                        return null;
					}
				}
				return executionSummariesCache[executionKey] as BackupJobExecutionSummary;
			}
		}
		#endregion

        #region Completed Executions

        /// <summary>
        /// Caches the run, puts its key first and saves its summary. Moving updatedTime then lets
        /// GetUpdatedTime show the change.
        /// </summary>
        public void RegisterNewHistoricalExecution(BackupJobExecution execution)
        {
            AddExecutionToTable(execution);
			SetUpdatedTime();
		}

        /// <summary>
        /// remove a given execution from history table, optionally deleting its files.
        /// </summary>
        /// <param name="execution"></param>
        /// <param name="deleteFiles"></param>
        public void RemoveExecutionFromTable(BackupJobExecution execution, bool deleteFiles)
        {
            BackupJobExecution backupJobExecution;
            BackupJobExecutionSummary backupJobExecutionSummary;
            // A summary that is not cached is loaded so its files are deleted too. The execution's
            // own settings are deleted through the object passed in.
            RemoveExecutionFromMemory(new ExecutionKey(execution.Key), out backupJobExecution, out backupJobExecutionSummary);
            // Without deleteFiles only the in-memory entries go. The saved summary section stays,
            // so a later reload in LoadExecutionKeys would list the key again.
            if (deleteFiles)
            {
                execution.DeleteSettings();
                // Passing false loads the summary without putting the just-removed entry back into
                // the cache.
                if (backupJobExecutionSummary == null) backupJobExecutionSummary = FetchExecutionSummary(execution.Key, false);
                if (backupJobExecutionSummary != null) backupJobExecutionSummary.DeleteSettings();
            }

        }

        /// <summary>
        /// removes an execution from memory cache & executionKeys collection
        /// </summary>
        /// <param name="key"></param>
        private void RemoveExecutionFromMemory(ExecutionKey key)
        {
            BackupJobExecution bje;
            BackupJobExecutionSummary bjes;
            RemoveExecutionFromMemory(key, out bje, out bjes);
        }

        /// <summary>
        /// removes an execution from memory cache & executionKeys collection
        /// </summary>
        /// <param name="key"></param>
        private void RemoveExecutionFromMemory(ExecutionKey key, out BackupJobExecution execution, out BackupJobExecutionSummary summary)
        {
            // Both outputs start as null, so callers can tell which objects were actually cached.
            summary = null;
            execution = null;
            lock (lockMe)
            {
                if (executionsCache.Contains(key))
                {
                    execution = executionsCache[key] as BackupJobExecution;
                    executionsCache.Remove(key);
                }
                // The key leaves the key list whether or not the execution itself was cached.
                executionKeys.Remove(key);
                if (executionSummariesCache.Contains(key))
                {
                    summary = (BackupJobExecutionSummary)executionSummariesCache[key];
                    executionSummariesCache.Remove(key);
                }
            }
        }

        /// <summary>
        /// Retrieves all execution keys, both current and achived
        /// in reverse chronological order, starting from most recent first
        /// </summary>
        /// <param name="jobKey"></param>
        /// <param name="includedArchived"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetSummariesExecutionKeys_InChronologicalOrderStartingFromLatest(string jobKey, bool includedArchived)
        {
            // Reads the "summaries" folder under the data path; includedArchived is passed on as
            // the include-subfolders flag.
            string path = Path.Combine(BasicPreferences.GetInstance().DataPath, "summaries");
            return GetExecutionKeysOutOfConfigFileNames_InChronologicalOrderStartingFromLatest(path, jobKey, includedArchived);
        }

        /// <summary>
        /// Retrieves all execution keys
        /// in reverse chronological order, starting from most recent first
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="jobKey"></param>
        /// <param name="includeSubfolders"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetExecutionKeysOutOfConfigFileNames_InChronologicalOrderStartingFromLatest(string fullPath, string jobKey, bool includeSubfolders)
        {
            // GetFiles runs when this method is called, so a missing folder throws here. Sorting
            // and name extraction run only as the caller enumerates. Order is by file write time,
            // newest first, not by key.
            DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
            // For jobKey "J1" the filter is "J1.*.config", so "J1.x7.config" yields "J1.x7". With
            // a null or blank jobKey every ".config" file matches.
            string searchFilter = String.IsNullOrWhiteSpace(jobKey) ? "*.config" : jobKey + ".*.config";
            return directoryInfo.GetFiles(searchFilter, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderByDescending(f => f.LastWriteTime)
                .Select(f => Path.GetFileNameWithoutExtension(f.Name));
        }

        /// <summary>
        /// Retrieves the list of most recent keys for each job, up to the given maximum entries.
        /// </summary>
        /// <param name="max"></param>
        /// <returns></returns>
        private List<ExecutionKey> GetLatestExecutionKeys(string key, int max)
        {
            // An empty list causes a reload from the saved summary sections before keys are
            // picked.
            if (executionKeys.Count == 0)
            {
                LoadExecutionKeys();
                if (executionKeys.Count > 0)
                {
                    EventLog.LogDebug("BackupHistory", "Reloaded " + executionKeys.Count + " execution keys from disk (were previously empty)");
                    SetUpdatedTime(); // Data for web!
                }
            }

            List<ExecutionKey> result = new List<ExecutionKey>();
            // With a job key, only that job's keys are taken, up to max when max is above zero.
            // Without a job key, each job first gets at most five keys.
            bool loadParticular = !string.IsNullOrEmpty(key);
            bool isMaxGiven = max > 0;

            if (!loadParticular && !isMaxGiven)
            {
                // With no job key and no max, this returns a copy of the whole shared list, taken
                // under the lock.
                return GetAllExecutionKeysSnapshot();
            }

            // some funky logic added to optimize this loop because it finds itself creating a lot of
            // BackupJobExecutionSummary objects unnecessarily.
            Dictionary<string, int> counts = new Dictionary<string, int>();
            bool completed = false;
            foreach (ExecutionKey execKey in executionKeys)
            {
                string jobKey = execKey.JobKey;
                if (loadParticular)
                {
                    if (key != jobKey)
                    {
                        continue;
                    }
                    result.Add(execKey);
                }
                else // loadParticular false
                {
                    // Counts are per job, so no single job fills the result before the others get
                    // a turn.
                    if (!counts.ContainsKey(jobKey))
                    {
                        counts.Add(jobKey, 0);
                    }

                    if (counts[jobKey] < 5)
                    {
                        counts[jobKey]++;
                        result.Add(execKey);
                    }
                }

                // Stops at exactly max; with max zero or less the loop runs to the end.
                if (isMaxGiven && result.Count == max)
                {
                    completed = true;
                    break;
                }
            }

            // If the per-job limit kept the above loop from reaching the maximum, fill up with the remaining keys.
            if (!loadParticular && !completed)
            {
                foreach (ExecutionKey execKey in executionKeys)
                {
                    // A key already taken in the first pass is not added twice.
                    if (!result.Contains(execKey))
                    {
                        result.Add(execKey);
                        if (isMaxGiven && result.Count == max)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }
        #endregion Complete Executions

        #region Report Fetches

        public BackupReport[] FetchLatestReports(string key, int max)
        {
            // This overload caches every execution it resolves.
            return FetchLatestReports(key, max, true);
        }

        public BackupReport[] FetchLatestReports(string key, int max, bool addToCache)
        {
            List<ExecutionKey> executions = GetLatestExecutionKeys(key, max);
            // Executions whose BackupReport is null are left out, so fewer than max reports can
            // come back.
            return GetReportsFromExecutionKeysList(executions, addToCache);
        }
		#endregion

		#region Summary Fetches
		public BackupJobExecutionSummary[] FetchLatestSummaries(string key, int max)
		{
			List<ExecutionKey> executions = GetLatestExecutionKeys(key, max);
			// Summaries resolved here are cached; any that fail to build are skipped.
			return GetExecutionSummariesFromExecutionKeysList(executions, true);
		}

        public bool AnySummariesExist()
        {
            // An empty list triggers a reload, so this reflects the saved summaries even if memory
            // was cleared.
            if (executionKeys.Count == 0)
            {
                LoadExecutionKeys();
            }
            return (executionKeys.Count > 0);
        }

        public List<BackupJobExecutionSummary> FetchLatestSummariesByDate(string key, int max, DateTime afterThisDate)
        {
            // This overload does not cache summaries it has to build.
            return FetchLatestSummariesByDate(key, max, false, afterThisDate);
        }

        public List<BackupJobExecutionSummary> FetchLatestSummariesByDate(string key, int max, bool addToCacheIfNotFound, DateTime afterThisDate)
        {
            List<ExecutionKey> executions = GetLatestExecutionKeys(key, max);
            // The date filter is applied after at most max keys are chosen. For example, with max
            // 10 and 4 of those runs starting before afterThisDate, 6 summaries are returned.
            return GetExecutionSummariesFromExecutionKeysList(executions, addToCacheIfNotFound, afterThisDate);
        }
        #endregion

        #region Full Report Fetches
        public BackupReporting.BackupReport FetchReport(string executionKey)
        {
            // Caches the execution; the returned report may be null if the execution has none.
            BackupJobExecution jobExecution = FetchExecution(new ExecutionKey(executionKey), true);
            return jobExecution.BackupReport;
        }

        public string FetchReportHtml(
            string executionKey, 
            HtmlReportType reportType, 
            out BackupReport report)
        {
            // The out report comes from the execution, while the HTML text comes separately from
            // the report cache under the same key string.
            report = FetchReport(executionKey);
            return HtmlReportCache.GetHtmlReport(executionKey, reportType);
        }
        #endregion Full Reports

        /// <summary>
        /// If any changes occured to the execution keys table? Maybe an additional entry was added,
        /// or perhaps an old entry that was previously missing was fetched from disk.
        /// </summary>
        /// <returns></returns>
        public DateTime GetUpdatedTime()
        {
            return updatedTime;
        }

        #region purely for PruneManager
        /// <summary>
        /// Can exist, since a new list is returned.
        /// </summary>
        /// <returns></returns>
        public List<ExecutionKey> GetAllExecutionKeysSnapshot()
        {
            lock (lockMe)
            {
                // A copy taken under the lock lets callers enumerate while other threads add or
                // remove keys.
                return new List<ExecutionKey>(executionKeys);
            }
        }

        public List<ExecutionKey> GetExecutionsStartedBefore(DateTime thisTime)
        {
            List<ExecutionKey> ways = new List<ExecutionKey>();
            foreach (ExecutionKey key in GetAllExecutionKeysSnapshot())
            {
                // Summaries are read without caching them; a summary that fails to load gives null
                // and its key is skipped. The comparison is strict, so a run starting exactly at
                // thisTime is kept out.
                BackupJobExecutionSummary jes = FetchExecutionSummary(key.Key, false);
                if (jes != null && jes.StartDateTime < thisTime)
                {
                    ways.Add(key);
                }
            }
            return ways;
        }

        public IEnumerable<string> GetFilePathsForExecution(ExecutionKey key)
        {
            // This is an iterator, so the two paths are computed only when enumerated: the
            // execution's settings file, then the summary's.
            yield return GetFileName(typeof(BackupJobExecution), FieldSetType.User, key.Key);
            yield return GetFileName(typeof(BackupJobExecutionSummary), FieldSetType.User, key.Key);
        }

        /// <summary>
        /// Clears the memory entries and the cached HTML reports for each key. DeleteSettings is
        /// not called, so saved sections stay on disk.
        /// </summary>
        public void RemoveFromMemory(List<ExecutionKey> list)
        {
            list.ForEach(
                delegate(ExecutionKey key)
                {
                    RemoveExecutionFromMemory(key);
                    HtmlReportCache.RemoveReports(key.Key);
                });
        }
        #endregion

		#region Private methods

		private void SetUpdatedTime()
		{
			updatedTime = DateTimeEx.Now;
		}

		private BackupReport[] GetReportsFromExecutionKeysList(List<ExecutionKey> executionKeys, bool addToCacheIfNotFound)
		{
			List<BackupReport> result = new List<BackupReport>();

			foreach (ExecutionKey key in executionKeys)
			{
				// The flag decides whether executions built on a miss are kept in executionsCache.
				BackupJobExecution jobExecution = FetchExecution(key, addToCacheIfNotFound);
				if (jobExecution != null && jobExecution.BackupReport != null)
				{
					result.Add(jobExecution.BackupReport);
				}
			}

			return result.ToArray();
		}

		private List<BackupJobExecutionSummary> GetExecutionSummariesFromExecutionKeysList(List<ExecutionKey> executionKeys, bool addToCacheIfNotFound, DateTime afterThisDate)
		{
			List<BackupJobExecutionSummary> result = new List<BackupJobExecutionSummary>();

			foreach(ExecutionKey key in executionKeys)
			{
				BackupJobExecutionSummary jobExecutionSummary = FetchExecutionSummary(key.Key, addToCacheIfNotFound);
				// The date test is inclusive: a summary starting exactly at afterThisDate is
				// returned.
				if(jobExecutionSummary != null && jobExecutionSummary.StartDateTime >= afterThisDate)
				{
					result.Add(jobExecutionSummary);
				}
			}

			return result;
		}

		private BackupJobExecutionSummary[] GetExecutionSummariesFromExecutionKeysList(List<ExecutionKey> executionKeys, bool addToCacheIfNotFound)
		{
			ArrayList result = new ArrayList();

			foreach(ExecutionKey key in executionKeys)
			{
				BackupJobExecutionSummary jobExecutionSummary = FetchExecutionSummary(key.Key, addToCacheIfNotFound);
				if(jobExecutionSummary != null)
				{
					result.Add(jobExecutionSummary);
				}
			}

			// The ArrayList holds only summaries, so the typed ToArray conversion yields a
			// BackupJobExecutionSummary array.
			return (BackupJobExecutionSummary[]) result.ToArray(typeof(BackupJobExecutionSummary));
		}

        /// <summary>
        /// Each StartTiming and StopTiming pair times one lookup of saved sections, keys alone or
        /// keys with data, and labels it with the SettingsBase.UseServer value.
        /// </summary>
        private void TestPerformance()
        {
            var dump = new PerformanceInfoDump(@"C:\performance.log");
            dump.StartTiming();
            var keys = KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobExecutionSummary));

            dump.StopTiming("BackupJobExecutionSummary: Fetching execution keys (SettingsBase.UseServer=" + SettingsBase.UseServer + " ");

            dump.StartTiming();
            keys = KeySettingAttribute.GetAllKeysForSavedSections(typeof (BackupJobExecution));
            dump.StopTiming("BackupJobExecution: Fetching execution keys (SettingsBase.UseServer=" + SettingsBase.UseServer + " ");

            

            dump.StartTiming();
            var keysAndNodes = KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof (BackupJobExecutionSummary));
            dump.StopTiming("BackupJobExecutionSummary: Fetching execution keys and data (SettingsBase.UseServer=" + SettingsBase.UseServer + " ");

            dump.StartTiming();
            keysAndNodes = KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof (BackupJobExecution));
            dump.StopTiming("BackupJobExecution: Fetching execution keys and data (SettingsBase.UseServer=" + SettingsBase.UseServer + " ");
        }

        private void LoadExecutionKeys()
        {
            // Keys come from the saved summary sections, so an execution without a summary is not
            // listed.
            var keys =
                new List<string>(KeySettingAttribute.GetAllKeysForSavedSections(typeof (BackupJobExecutionSummary))).
                    ConvertAll(key => new ExecutionKey(key));
            keys.Sort();
            // Sorting and reversing gives descending order by ExecutionKey's own comparison, which
            // the rest of the class treats as newest first.
            keys.Reverse();
            lock (lockMe)
            {
                // The new list is built outside the lock and only the reference swap happens
                // inside; code still enumerating the old list keeps using it.
                executionKeys = keys;
            }
            EventLog.LogDebug("BackupHistory", "LoadExecutionKeys loaded " + keys.Count + " keys");

        }

        private void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            
			// The caches must exist before SetupSummaries, because it calls FetchExecution, which
			// reads executionsCache.
			if(executionsCache == null)
			{
				executionsCache = new Cache(50, 0.5, new TimeSpan(1, 0, 0));
			}
			if(executionSummariesCache == null)
			{
                executionSummariesCache = new Cache(625, 0.8, new TimeSpan(1, 0, 0));
			}

            // This exists because before 5.1.1 BackupJobExecutionSummaries did
            // not exist. As of that time, a summary will get created for each
            // of the BackupJobExecution objects on disk.  
            //
            if (!HasCreatedSummaries)
            {
                // This runs before LoadExecutionKeys, so summaries saved here are included in the
                // loaded key list.
                SetupSummaries();
                HasCreatedSummaries = true;
                // Saving the static settings keeps the flag true across restarts.
                StaticSettings.Save(typeof(BackupHistory));
            }

			// load execution keys
			this.LoadExecutionKeys();
			SetUpdatedTime();
		}

		/// <summary>
		/// Saves a summary for every stored execution that has none. For example, executions {a, b,
		/// c} and summaries {b} leave a and c to process, unless an execution's report is hidden.
		/// </summary>
		private void SetupSummaries()
		{
            String[] ogKeys = KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobExecution));
            String[] sumKeys = KeySettingAttribute.GetAllKeysForSavedSections(typeof(BackupJobExecutionSummary));

            SortedList keys = new SortedList();
            foreach (String key in ogKeys)
                keys.Add(key, key);

            foreach (String key in sumKeys)
            {
                if (keys.ContainsKey(key))
                    keys.Remove(key);
            }

            try
            {

                foreach (String key in keys.Keys)
                {
                    try
                    {
                        // Each execution fetched here is also left in executionsCache.
                        BackupJobExecution bje = FetchExecution(new ExecutionKey(key));

                        if (!bje.IsReportHidden)
                        {
                            BackupJobExecutionSummary sum = new BackupJobExecutionSummary(bje);
                            sum.SaveSettings();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one key is written to the console and the loop goes on to
                        // the next key.
                        Console.Out.WriteLine(e.ToString());
                    }
                }
            }
            catch
            {
            }
		}

        private void AddExecutionToTable(BackupJobExecution execution)
        {
            AddExecutionToTable(execution, true);
        }

        /// <summary>
        /// With addToCache false the key list is left alone, and the execution only replaces an
        /// entry already cached. The summary is still saved and cached either way.
        /// </summary>
        private void AddExecutionToTable(BackupJobExecution execution, bool addToCache)
        {
            lock (lockMe)
            {
                ExecutionKey key = new ExecutionKey(execution.Key);
                if (addToCache && !executionKeys.Contains(key))
                {
                    // Inserting at the front keeps the list newest first without sorting it again.
                    executionKeys.Insert(0, key);
                }
                if (addToCache || executionsCache.Contains(key))
                {
                    executionsCache[key] = execution;
                }

                // Don't create summaries of hidden executions.
                if (!execution.IsReportHidden)
                {
                    try
                    {
                        BackupJobExecutionSummary executionSummary = new BackupJobExecutionSummary(execution);
                        executionSummary.SaveSettings();
                        // The summary is saved before it is cached. If building or saving fails,
                        // the error is logged but the execution stays registered.
                        executionSummariesCache[key] = executionSummary;
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Medium, "BackupHistory", string.Empty, string.Empty, ex);
                    }
                }
            }
        }

        private void ArchiveOldHistoryFiles()
        {
        }
        #endregion

        #region IDeserializationCallback Members

        public override void OnDeserialization(object sender)
        {
            // The base class restores its state first; Init then builds the caches and loads the
            // keys that the serialization constructor skipped.
            base.OnDeserialization(sender);

            Init();
        }

        #endregion

        #region IReportsProvider Members

        BackupReporting.BackupReport BackupReporting.IReportsProvider.FetchReportByKey(string reportKey)
        {
            // Same as FetchReport, so the fetched execution is cached.
            return FetchReport(reportKey);
        }

        #endregion
    }
}
