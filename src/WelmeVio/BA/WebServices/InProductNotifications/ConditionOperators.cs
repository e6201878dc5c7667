/*
 * Turns operator tokens from notification rules into ComparisonOperator values and evaluates them
 * against versions, integers and dates. CompareVersion and CompareDate send Exists and NotExists
 * through ApplyPresence and every other operator through ApplyOrdered, which reads only the sign
 * of a CompareTo result. CompareInt has no presence check. WithinDays stands apart because it
 * measures against a supplied current time rather than a fixed target.
 */
using System;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    public static class ConditionOperators
    {
        /// <summary>
        /// Matching ignores case and surrounding whitespace, and a null token is treated as empty.
        /// An unknown token still sets op to Eq, so callers must check the return value before
        /// using op.
        /// </summary>
        public static bool TryParse(string token, out ComparisonOperator op)
        {
            switch ((token ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "eq": op = ComparisonOperator.Eq; return true;
                case "ne": op = ComparisonOperator.Ne; return true;
                case "lt": op = ComparisonOperator.Lt; return true;
                case "lte": op = ComparisonOperator.Lte; return true;
                case "gt": op = ComparisonOperator.Gt; return true;
                case "gte": op = ComparisonOperator.Gte; return true;
                case "before": op = ComparisonOperator.Before; return true;
                case "after": op = ComparisonOperator.After; return true;
                case "within_days": op = ComparisonOperator.WithinDays; return true;
                case "exists": op = ComparisonOperator.Exists; return true;
                case "not_exists": op = ComparisonOperator.NotExists; return true;
                default: op = ComparisonOperator.Eq; return false;
            }
        }

        public static bool IsPresenceOperator(ComparisonOperator op)
        {
            return op == ComparisonOperator.Exists || op == ComparisonOperator.NotExists;
        }

        public static bool ApplyPresence(bool hasValue, ComparisonOperator op)
        {
            return op == ComparisonOperator.NotExists ? !hasValue : hasValue;
        }

        // compareSign is the result of comparing actual to target as (actual - target).
        public static bool ApplyOrdered(int compareSign, ComparisonOperator op)
        {
            // WithinDays, Exists and NotExists fall to the default and yield false, so they must
            // be handled before this is called. Before and After share the Lt and Gt branches, so
            // both are strict.
            switch (op)
            {
                case ComparisonOperator.Eq: return compareSign == 0;
                case ComparisonOperator.Ne: return compareSign != 0;
                case ComparisonOperator.Lt:
                case ComparisonOperator.Before: return compareSign < 0;
                case ComparisonOperator.Lte: return compareSign <= 0;
                case ComparisonOperator.Gt:
                case ComparisonOperator.After: return compareSign > 0;
                case ComparisonOperator.Gte: return compareSign >= 0;
                default: return false;
            }
        }

        public static bool CompareVersion(Version actual, ComparisonOperator op, Version target)
        {
            if (IsPresenceOperator(op))
            {
                return ApplyPresence(actual != null, op);
            }
            // With an ordered operator, a null on either side is never a match, not even for Ne.
            if (actual == null || target == null)
            {
                return false;
            }
            return ApplyOrdered(actual.CompareTo(target), op);
        }

        /// <summary>
        /// Exists and NotExists reach ApplyOrdered's default here and return false.
        /// </summary>
        public static bool CompareInt(int actual, ComparisonOperator op, int target)
        {
            return ApplyOrdered(actual.CompareTo(target), op);
        }

        public static bool CompareDate(DateTime? actual, ComparisonOperator op, DateTime target)
        {
            if (IsPresenceOperator(op))
            {
                return ApplyPresence(actual.HasValue, op);
            }
            if (!actual.HasValue)
            {
                return false;
            }
            return ApplyOrdered(actual.Value.CompareTo(target), op);
        }

        public static bool WithinDays(DateTime? actual, int days, DateTime nowUtc)
        {
            if (!actual.HasValue)
            {
                return false;
            }
            // A negative window matches nothing.
            if (days < 0)
            {
                return false;
            }
            // A window reaching back past DateTime.MinValue would make AddDays throw, so it is
            // treated as covering every date.
            if (days >= (nowUtc - DateTime.MinValue).TotalDays)
            {
                return true;
            }
            // Example: nowUtc at noon on day 100 with days 7 gives a threshold of noon on day 93.
            // Dates at or after it match, and dates later than nowUtc match too because there is
            // no upper bound.
            return actual.Value >= nowUtc.AddDays(-days);
        }
    }
}
