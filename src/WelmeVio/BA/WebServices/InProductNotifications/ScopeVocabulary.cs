using System;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // The words rules use for engines, destinations, selections, features and licence capabilities:
    // the names of the program's own enums, compared ignoring case, underscores and spaces
    // ("file_copy" and "FileCopy" are one word). An engine may leave off its "Engine" ending.
    public static class ScopeVocabulary
    {
        public static bool TryResolveEngine(string token, out BackupEngineType engine)
        {
            return TryResolve(token, out engine) || TryResolve(token + "Engine", out engine);
        }

        public static bool TryResolveDestination(string token, out DestinationType destination)
        {
            return TryResolve(token, out destination);
        }

        public static bool TryResolveSelection(string token, out SelectionKind kind)
        {
            return TryResolve(token, out kind);
        }

        public static bool TryResolveFeature(string token, out FeatureKind feature)
        {
            return TryResolve(token, out feature);
        }

        // Several capabilities may be named at once, separated by commas; all of them are required.
        public static bool TryResolveCapability(string token, out BACapabilities flags)
        {
            flags = BACapabilities.None;
            foreach (string part in (token ?? string.Empty).Split(','))
            {
                BACapabilities one;
                if (!TryResolve(part, out one))
                    return false;
                flags |= one;
            }
            return true;
        }

        internal static bool TryResolve<T>(string token, out T value) where T : struct
        {
            string word = Fold(token);
            foreach (T candidate in Enum.GetValues(typeof(T)))
            {
                if (word.Length > 0 && Fold(candidate.ToString()) == word)
                {
                    value = candidate;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        private static string Fold(string token)
        {
            return new string((token ?? string.Empty).Where(c => c != '_' && !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
        }
    }

    public static class MetricTypeParser
    {
        // "last_run_date", "last_success_date", "last_success_version", "consecutive_failures".
        public static bool TryParse(string token, out MetricType metric)
        {
            return ScopeVocabulary.TryResolve(token, out metric);
        }
    }

    // Whether a job falls in a scope, or has a given engine or destination. An unknown word matches no job.
    public static class ScopeMatcher
    {
        public static bool Matches(JobConfigSnapshot job, Scope scope)
        {
            if (job == null)
                return false;
            if (scope == null || scope.IsWholeInstall)
                return true;
            if (scope.Engine != null && !MatchesEngine(job.Engine, scope.Engine))
                return false;
            if (scope.Destination != null && !MatchesDestination(job.Destination, scope.Destination))
                return false;
            FeatureKind feature;
            if (scope.Feature != null && !(ScopeVocabulary.TryResolveFeature(scope.Feature, out feature) && job.HasFeature(feature)))
                return false;
            return true;
        }

        public static bool MatchesEngine(BackupEngineType engine, string token)
        {
            BackupEngineType wanted;
            return ScopeVocabulary.TryResolveEngine(token, out wanted) && wanted == engine;
        }

        public static bool MatchesDestination(DestinationType destination, string token)
        {
            DestinationType wanted;
            return ScopeVocabulary.TryResolveDestination(token, out wanted) && wanted == destination;
        }
    }
}
