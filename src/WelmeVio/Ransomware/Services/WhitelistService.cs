/*
 * Edits the user whitelist by loading it, changing one category and saving it only when something
 * actually changed. A static lock serialises all public calls across every instance. Each
 * successful add or remove is also queued per category on the instance.
 * NotifyWebServiceOfWhitelistUpdatesAsync later sends that queue as a single message.
 * ApplyWhitelist filters file paths against the whitelist combined from all sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Notifiers;
using WelmeVio.Ransomware.Whitelists;

namespace WelmeVio.Ransomware.Services
{
    public class WhitelistService : IWhitelistService
    {
        /// <summary>
        /// The lock is static, so two service instances cannot load and save the file at the same
        /// time. Monitor locks are re-entrant, so the public methods can call LoadWhitelist while
        /// already holding the lock.
        /// </summary>
        private static readonly object ApiLock = new object();

        private readonly IWhitelistLoader whitelistLoader;
        private readonly IWhitelistSaver whitelistSaver;
        private readonly IWebServiceNotifier webServiceNotifier;
        private readonly ILoggingFacade loggingFacade;

        /// <summary>
        /// Additions waiting to be reported, with one list for each of the four categories.
        /// AddEntry indexes by category, so a category outside these four throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<WhitelistCategory, List<string>> addedEntriesToNotify = new Dictionary<WhitelistCategory, List<string>>
        {
            {WhitelistCategory.FileName, new List<string>()},
            {WhitelistCategory.FilePath, new List<string>()},
            {WhitelistCategory.Directory, new List<string>()},
            {WhitelistCategory.Extension, new List<string>()}
        };

        /// <summary>
        /// Removals waiting to be reported, keyed the same way as the additions.
        /// </summary>
        private readonly Dictionary<WhitelistCategory, List<string>> removedEntriesToNotify = new Dictionary<WhitelistCategory, List<string>>
        {
            {WhitelistCategory.FileName, new List<string>()},
            {WhitelistCategory.FilePath, new List<string>()},
            {WhitelistCategory.Directory, new List<string>()},
            {WhitelistCategory.Extension, new List<string>()}
        };

        public WhitelistService(IWhitelistLoader whitelistLoader, IWhitelistSaver whitelistSaver, IWebServiceNotifier webServiceNotifier, ILoggingFacade loggingFacade)
        {
            this.whitelistLoader = whitelistLoader;
            this.whitelistSaver = whitelistSaver;
            this.webServiceNotifier = webServiceNotifier;
            this.loggingFacade = loggingFacade;
        }

        /// <summary>
        /// An entry already present, ignoring case, returns false and the whitelist file is not
        /// rewritten.
        /// </summary>
        public void AddWhitelistEntry(WhitelistCategory category, string entry)
        {
            lock (ApiLock)
            {
                IWhitelist whitelist = LoadWhitelist(WhitelistSource.User);
                bool entryAdded = AddEntry(whitelist, category, entry);
                if (entryAdded) whitelistSaver.SaveWhitelist(whitelist);
            }
        }

        public void AddWhitelistEntries(WhitelistCategory category, IEnumerable<string> entries)
        {
            lock (ApiLock)
            {
                IWhitelist whitelist = LoadWhitelist(WhitelistSource.User);
                bool save = false;

                foreach (string entry in entries)
                {
                    // The non-short-circuit |= runs AddEntry for every entry. With "a" already
                    // stored, the inputs "A" and "b" give false and then true, so the file is
                    // saved once.
                    save |= AddEntry(whitelist, category, entry);
                }

                if (save) whitelistSaver.SaveWhitelist(whitelist);
            }
        }

        public void RemoveWhitelistEntry(WhitelistCategory category, string entry)
        {
            lock (ApiLock)
            {
                IWhitelist whitelist = LoadWhitelist(WhitelistSource.User);
                bool entryRemoved = RemoveEntry(whitelist, category, entry);
                if (entryRemoved) whitelistSaver.SaveWhitelist(whitelist);
            }
        }

        public void RemoveWhitelistEntries(WhitelistCategory category, IEnumerable<string> entries)
        {
            lock (ApiLock)
            {
                IWhitelist whitelist = LoadWhitelist(WhitelistSource.User);
                bool save = false;

                foreach (string entry in entries)
                {
                    // Every entry is processed, and the file is saved once if at least one removal
                    // happened.
                    save |= RemoveEntry(whitelist, category, entry);
                }

                if (save) whitelistSaver.SaveWhitelist(whitelist);
            }
        }

        public IWhitelist LoadWhitelist(WhitelistSource source)
        {
            lock (ApiLock)
            {
                return whitelistLoader.LoadWhitelist(source);
            }
        }

        public List<string> ApplyWhitelist(List<string> filePaths)
        {
            lock (ApiLock)
            {
                // The whitelist is loaded from all sources, not just the user one.
                // SortOutFileWildcardsAndFilePaths is called on it before Apply filters the paths.
                IWhitelist whitelist = LoadWhitelist(WhitelistSource.All);
                whitelist.SortOutFileWildcardsAndFilePaths();
                List<string> whitelistedFilePaths = whitelist.Apply(filePaths);

                loggingFacade.Log($"Applying whitelist - files before ({filePaths.Count}), files after ({whitelistedFilePaths.Count})'");

                return whitelistedFilePaths;
            }
        }

        /// <summary>
        /// Returns without sending when all eight pending lists are empty. Otherwise one message
        /// goes out with an add list and a remove list for each category.
        /// </summary>
        public async Task NotifyWebServiceOfWhitelistUpdatesAsync(CancellationToken cancellationToken)
        {
            bool addEntriesToNotifyAreEmpty = addedEntriesToNotify.All(e => !e.Value.Any());
            bool removeEntriesToNotifyAreEmpty = removedEntriesToNotify.All(e => !e.Value.Any());
            if (addEntriesToNotifyAreEmpty && removeEntriesToNotifyAreEmpty) return;

            var dataString = new
            {
                FileNameAdd = addedEntriesToNotify[WhitelistCategory.FileName],
                FileNameRemove = removedEntriesToNotify[WhitelistCategory.FileName],
                FilePathAdd = addedEntriesToNotify[WhitelistCategory.FilePath],
                FilePathRemove = removedEntriesToNotify[WhitelistCategory.FilePath],
                DirectoryAdd = addedEntriesToNotify[WhitelistCategory.Directory],
                DirectoryRemove = removedEntriesToNotify[WhitelistCategory.Directory],
                ExtensionAdd = addedEntriesToNotify[WhitelistCategory.Extension],
                ExtensionRemove = removedEntriesToNotify[WhitelistCategory.Extension]
            };
            await webServiceNotifier.SendMessageAsync(dataString, WebServiceMessageType.Whitelist, cancellationToken);
        }

        private bool AddEntry(IWhitelist whitelist, WhitelistCategory category, string entry)
        {
            List<string> entries = whitelist[category];
            // Duplicates are compared with OrdinalIgnoreCase, but a new entry is stored and queued
            // exactly as given, with its original casing.
            if (entries.Contains(entry, StringComparer.OrdinalIgnoreCase)) return false;

            loggingFacade.Log($"Adding whitelist entry '{entry}' in category '{category}'");
            entries.Add(entry);
            addedEntriesToNotify[category].Add(entry);
            return true;
        }

        private bool RemoveEntry(IWhitelist whitelist, WhitelistCategory category, string entry)
        {
            // RemoveAll drops every case-insensitive match, so removing "FOO" from "Foo" and "foo"
            // removes 2. The notification still records "FOO" only once.
            int numberRemoved = whitelist[category].RemoveAll(e => e.Equals(entry, StringComparison.OrdinalIgnoreCase));
            if (numberRemoved <= 0) return false;

            loggingFacade.Log($"Removing whitelist entry '{entry}' in category '{category}'");
            removedEntriesToNotify[category].Add(entry);
            return true;
        }
    }
}
