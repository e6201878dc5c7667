/*
 * Holds the settings of a catalogue search: the text, a result limit, the backups to search,
 * Hyper-V guest settings, and conditions on size, modified date and created date. Static tests
 * check one file's values against those conditions. Each test switches on the chosen option and
 * returns false as soon as the value falls outside the condition. The 'any' option and any
 * unlisted option return true.
 */
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.HyperV;
using System;
using System.Collections.Generic;

namespace WelmeVio.FileCatalogue.Searchable
{
    public class SearchQuery
    {
        /// <summary>
        /// Each option selects which of the matching bound properties the Match methods read.
        /// </summary>
        public enum SizeEnum { anySize = 0, equal, lessThan, biggerThan, between }
        public enum DateEnum { anyDate = 0, equal, after, before, between }

        public SearchQuery(IList<BackupSummary> backups, String searchFor, int limit)
        {
            Backups = backups;
            SearchFor = searchFor;
            LimitResults = limit;
            // No guest by default; the longer constructor replaces it.
            Guest = Maybe<IKnowHyperVGuest>.Nothing;
        }

        /// <summary>
        /// Sets the Hyper-V fields after the basic constructor has set the search text, limit,
        /// backups and default guest.
        /// </summary>
        public SearchQuery(IList<BackupSummary> backups, String searchFor, int limit, bool onlyHyperVGuests, Maybe<IKnowHyperVGuest> guest)
            : this(backups, searchFor, limit)
        {
            OnlyHyperVGuests = onlyHyperVGuests;
            Guest = guest;
        }

        /// <summary>
        /// LimitResults is only stored here; no method in this class applies it.
        /// </summary>
        public String SearchFor { get; set; }
        public int LimitResults { get; set; }
        public IList<BackupSummary> Backups { get; set; }

        // HyperV Section
        public bool OnlyHyperVGuests { get; set; }
        public Maybe<IKnowHyperVGuest> Guest { get; set; }


        /// <summary>
        /// Defaults to anySize, the zero value, which turns off the size test.
        /// </summary>
        public SizeEnum SizeOption { get; set; }
        public long SizeEqual { get; set; }
        public long SizeLessThan { get; set; }
        public long SizeBiggerThan { get; set; }

        /// <summary>
        /// Both date options default to anyDate, the zero value, so an unset date condition never
        /// rejects a file.
        /// </summary>
        public DateEnum ModifiedOption { get; set; }
        public DateTime ModifiedEqual { get; set; }
        public DateTime ModifiedAfter { get; set; }
        public DateTime ModifiedBefore { get; set; }

        public DateEnum CreatedOption { get; set; }
        public DateTime CreatedEqual { get; set; }
        public DateTime CreatedAfter { get; set; }
        public DateTime CreatedBefore { get; set; }

        public static bool MatchCreatedCriteria(DateTime created, SearchQuery query)
        {
            // Only the file's timestamp is cut to midnight; the query dates are compared as given.
            var createdDate = created.Date;
            switch (query.CreatedOption)
            {
                case SearchQuery.DateEnum.equal:
                    if (AbsoluteDateTimeComparer.Instance.Compare(createdDate, query.CreatedEqual) != 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.before:
                    // Before and after are strict: a date equal to the bound fails both.
                    if (AbsoluteDateTimeComparer.Instance.Compare(createdDate, query.CreatedBefore) >= 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.after:
                    if (AbsoluteDateTimeComparer.Instance.Compare(createdDate, query.CreatedAfter) <= 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.between:
                    // Between is inclusive on both ends, with CreatedAfter as the lower bound and
                    // CreatedBefore as the upper.
                    if (AbsoluteDateTimeComparer.Instance.Compare(createdDate, query.CreatedAfter) < 0 ||
                        AbsoluteDateTimeComparer.Instance.Compare(createdDate, query.CreatedBefore) > 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        public static bool MatchModifiedCriteria(DateTime modified, SearchQuery query)
        {
            // Same rules as MatchCreatedCriteria, applied to the modified date and the Modified
            // bounds.
            var modifiedDate = modified.Date;
            switch (query.ModifiedOption)
            {
                case SearchQuery.DateEnum.equal:
                    if (AbsoluteDateTimeComparer.Instance.Compare(modifiedDate, query.ModifiedEqual) != 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.before:
                    if (AbsoluteDateTimeComparer.Instance.Compare(modifiedDate, query.ModifiedBefore) >= 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.after:
                    if (AbsoluteDateTimeComparer.Instance.Compare(modifiedDate, query.ModifiedAfter) <= 0)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.DateEnum.between:
                    if (AbsoluteDateTimeComparer.Instance.Compare(modifiedDate, query.ModifiedAfter) < 0 ||
                        AbsoluteDateTimeComparer.Instance.Compare(modifiedDate, query.ModifiedBefore) > 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        public static bool MatchSizeCriteria(long size, SearchQuery query)
        {
            switch (query.SizeOption)
            {
                case SearchQuery.SizeEnum.equal:
                    if (size != query.SizeEqual)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.SizeEnum.lessThan:
                    // Strict: with SizeLessThan 200 a size of 200 fails, and with SizeBiggerThan
                    // 200 a size of 200 fails too.
                    if (size >= query.SizeLessThan)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.SizeEnum.biggerThan:
                    if (size <= query.SizeBiggerThan)
                    {
                        return false;
                    }
                    break;

                case SearchQuery.SizeEnum.between:
                    // Inclusive range from SizeBiggerThan up to SizeLessThan: with 100 and 200,
                    // sizes 100 and 200 pass, 99 and 201 fail.
                    if (size < query.SizeBiggerThan || size > query.SizeLessThan)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }
}
