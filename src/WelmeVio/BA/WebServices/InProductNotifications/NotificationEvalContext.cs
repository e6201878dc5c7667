using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // One job's config, reduced to what the rules test.
    // Kept provider-agnostic so the core never references the live BackupJob type.
    public sealed class JobConfigSnapshot
    {
        public string JobKey { get; set; }

        public BackupEngineType Engine { get; set; }
        public DestinationType Destination { get; set; }

        public ISet<SelectionKind> Selections { get; set; }

        public bool EncryptionEnabled { get; set; }
        public bool BitLocker { get; set; }
        public bool Immutability { get; set; }
        public bool DataContainer { get; set; }
        public bool CsgScan { get; set; }
        public bool Shield { get; set; }

        public JobConfigSnapshot()
        {
            // Starts empty so HasSelection answers false rather than failing; a caller may still
            // set Selections to null.
            Selections = new HashSet<SelectionKind>();
        }

        public bool HasSelection(SelectionKind kind)
        {
            return Selections != null && Selections.Contains(kind);
        }

        public bool HasFeature(FeatureKind feature)
        {
            switch (feature)
            {
                case FeatureKind.Immutability: return Immutability;
                case FeatureKind.Encryption: return EncryptionEnabled;
                case FeatureKind.BitLocker: return BitLocker;
                case FeatureKind.Csg: return CsgScan;
                case FeatureKind.DataContainer: return DataContainer;
                case FeatureKind.Shield: return Shield;
                // A feature with no flag on the snapshot counts as off, so a rule asking for it to
                // be true never matches.
                default: return false;
            }
        }
    }

    // Everything a rule may consult. Populated once by the caller, then passed
    // to every rule's Evaluate — rules are pure and never reach into live singletons themselves.
    public sealed class NotificationEvalContext
    {
        // Install
        public Version InstallVersion { get; set; }
        public Version OsVersion { get; set; }
        public bool IsServer { get; set; }
        public bool IsMbcConnected { get; set; }

        // Licensing
        public BACapabilities Capabilities { get; set; }
        public NotificationLicenseType LicenseType { get; set; }

        // Patches
        public ISet<string> AppliedPatches { get; set; }
        public ISet<string> EnabledPatches { get; set; }

        // Jobs
        public IList<JobConfigSnapshot> Jobs { get; set; }

        // The time the evaluation is made for.
        public DateTime EvaluationTimeUtc { get; set; }

        // Scoped-metric provider. When null, every scope resolves to no matching job.
        public Func<Scope, ScopedMetricResult> ScopedMetricsResolver { get; set; }

        public NotificationEvalContext()
        {
            // Patch names compare ignoring case, so a rule naming a patch in a different case
            // still matches.
            AppliedPatches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            EnabledPatches = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Jobs = new List<JobConfigSnapshot>();
            // Defaults mean an unpopulated context has no capabilities and an Unknown licence
            // type, which no parsed license_type rule can equal.
            Capabilities = BACapabilities.None;
            LicenseType = NotificationLicenseType.Unknown;
        }

        public ScopedMetricResult ResolveScopedMetrics(Scope scope)
        {
            if (ScopedMetricsResolver == null)
                return ScopedMetricResult.NoMatchingJob;

            // A resolver that returns null is treated the same as having no resolver.
            return ScopedMetricsResolver(scope) ?? ScopedMetricResult.NoMatchingJob;
        }
    }
}
