/*
 * Defines the leaf conditions of the notification rule tree; each is a RuleNode whose Evaluate
 * reads only the NotificationEvalContext passed in and returns whether the condition holds.
 * RuleParser builds them from the feed, either through constructors into readonly fields or, for
 * FeatureConfigCondition, through an object initializer into public fields. Within one condition
 * every configured check must pass, and an unset nullable check is skipped. Version thresholds may
 * carry the "$current_version" token, which ConditionValues resolves against the context at
 * evaluation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Resolves value strings that may contain the "$current_version" token, which stands for the
    // installed product version.
    internal static class ConditionValues
    {
        public const string CurrentVersionToken = "$current_version";

        /// <summary>
        /// Returns the context's install version for the token in any letter case, otherwise the
        /// parsed version, or null when the string does not parse, for example "8", since
        /// Version.TryParse needs at least major and minor.
        /// </summary>
        public static Version ResolveVersion(string raw, NotificationEvalContext context)
        {
            if (string.Equals(raw, CurrentVersionToken, StringComparison.OrdinalIgnoreCase))
                return context.InstallVersion;

            Version parsed;
            return Version.TryParse(raw, out parsed) ? parsed : null;
        }
    }

    // Compares the running product version against a threshold (comparison form) or an interval
    // (min/max form, min inclusive, max exclusive). In the interval form an unknown installed version never matches.
    public sealed class VersionCondition : RuleNode
    {
        /// <summary>
        /// Selects the interval form over the comparison form; the fields of the form not chosen
        /// stay null or default.
        /// </summary>
        private readonly bool useRange;
        private readonly ComparisonOperator op;
        private readonly string valueRaw;   // resolved lazily so $current_version is late-bound
        private readonly Version min;
        private readonly Version max;

        public VersionCondition(ComparisonOperator op, string valueRaw)
        {
            useRange = false;
            this.op = op;
            this.valueRaw = valueRaw;
        }

        public VersionCondition(Version min, Version max)
        {
            useRange = true;
            this.min = min;
            this.max = max;
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            Version installed = context.InstallVersion;

            // Example: with min 8.0 and max 9.0, installed 8.5.1 passes, 9.0 and 9.0.1 fail
            // because max is exclusive, and 7.9 fails on min; a null bound leaves that side open.
            if (useRange)
            {
                if (installed == null)
                    return false;

                if (min != null && installed < min) return false;
                if (max != null && installed >= max) return false;
                return true;
            }

            // The threshold is resolved again on every call, so "$current_version" follows
            // whichever context is passed; a string that does not parse reaches CompareVersion as
            // null.
            Version threshold = ConditionValues.ResolveVersion(valueRaw, context);
            return ConditionOperators.CompareVersion(installed, op, threshold);
        }
    }

    // Matches the Windows PRODUCT TYPE (server vs client) and/or the OS version.
    public sealed class OsCondition : RuleNode
    {
        private readonly bool? requireServer;
        private readonly ComparisonOperator? versionOp;
        private readonly Version versionValue;

        public OsCondition(bool? requireServer, ComparisonOperator? versionOp, Version versionValue)
        {
            this.requireServer = requireServer;
            this.versionOp = versionOp;
            this.versionValue = versionValue;
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            // A null requireServer accepts both server and client; a set value must equal
            // context.IsServer.
            if (requireServer.HasValue && requireServer.Value != context.IsServer)
                return false;

            // Without an operator the OS version is not checked, so a rule can test only the
            // product type.
            if (versionOp.HasValue && !ConditionOperators.CompareVersion(context.OsVersion, versionOp.Value, versionValue))
                return false;

            return true;
        }
    }

    // True when a named patch is in the requested state:
    //   applied  -> applied = true
    //   absent   -> applied = false
    //   enabled  -> enabled = true
    //   disabled -> applied = true AND enabled = false
    public sealed class PatchStateCondition : RuleNode
    {
        private readonly string patch;
        private readonly PatchState state;

        public PatchStateCondition(string patch, PatchState state)
        {
            this.patch = patch;
            this.state = state;
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            // Both sets are checked up front so every state is decided from two booleans; an empty
            // patch name or a null set counts as not present.
            bool applied = HasPatch(context.AppliedPatches);
            bool enabled = HasPatch(context.EnabledPatches);

            switch (state)
            {
                case PatchState.Applied:  return applied;
                case PatchState.Absent:   return !applied;
                case PatchState.Enabled:  return enabled;
                // Disabled needs the patch applied, so an absent patch is neither enabled nor
                // disabled.
                case PatchState.Disabled: return applied && !enabled;
                default:                  return false;
            }
        }

        private bool HasPatch(ISet<string> set)
        {
            // The lookup follows the set's own comparer; the context's default sets ignore case.
            return !string.IsNullOrEmpty(patch)
                && set != null
                && set.Contains(patch);
        }
    }

    // Matches the MBC connection state, the licence capability flags and the licence type.
    // Read-only — this condition only reads the state already held in the context.
    public sealed class LicenseCondition : RuleNode
    {
        private readonly bool? mbcConnected;
        private readonly BACapabilities? capability;
        private readonly bool capabilityNegate;     // true = "lacks at least one of the flags"
        private readonly NotificationLicenseType? licenseType;

        public LicenseCondition(bool? mbcConnected, BACapabilities? capability, bool capabilityNegate, NotificationLicenseType? licenseType)
        {
            this.mbcConnected = mbcConnected;
            this.capability = capability;
            this.capabilityNegate = capabilityNegate;
            this.licenseType = licenseType;
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            if (mbcConnected.HasValue && mbcConnected.Value != context.IsMbcConnected)
                return false;

            if (capability.HasValue)
            {
                // Example: requiring flags A|B while holding only A gives hasAll false, which
                // fails a plain check and passes a negated one; holding both A and B reverses both
                // outcomes.
                bool hasAll = (context.Capabilities & capability.Value) == capability.Value;
                if (hasAll == capabilityNegate)
                    return false;
            }

            // An unset licence type accepts any, Unknown included; a set one must match exactly.
            if (licenseType.HasValue && licenseType.Value != context.LicenseType)
                return false;

            return true;
        }
    }

    // Whole-install boolean: TRUE when ANY job matches every given constraint.
    public sealed class FeatureConfigCondition : RuleNode
    {
        /// <summary>
        /// Null string fields and null flags mean no constraint; every set one must hold on the
        /// same job, not across different jobs.
        /// </summary>
        public string Engine;
        public string Destination;
        public string Selection;

        public bool? Encryption;
        public bool? BitLocker;
        public bool? Immutability;
        public bool? DataContainer;
        public bool? Csg;
        public bool? Shield;
        public bool? MbcHyperV;

        public override bool Evaluate(NotificationEvalContext context)
        {
            if (context.Jobs == null)
                return false;

            // An empty job list yields false; Any stops at the first job that matches.
            return context.Jobs.Any(job => JobMatches(job, context));
        }

        private bool JobMatches(JobConfigSnapshot job, NotificationEvalContext context)
        {
            // Null entries in the list never match.
            if (job == null)
                return false;

            if (Engine != null && !ScopeMatcher.MatchesEngine(job.Engine, Engine))
                return false;

            if (Destination != null && !ScopeMatcher.MatchesDestination(job.Destination, Destination))
                return false;

            if (Selection != null && !MatchesSelection(job))
                return false;

            if (!MatchesFlag(Encryption, job.EncryptionEnabled)) return false;
            if (!MatchesFlag(BitLocker, job.BitLocker)) return false;
            if (!MatchesFlag(Immutability, job.Immutability)) return false;
            if (!MatchesFlag(DataContainer, job.DataContainer)) return false;
            if (!MatchesFlag(Csg, job.CsgScan)) return false;
            if (!MatchesFlag(Shield, job.Shield)) return false;

            // mbc_hv: connected to an MBC server AND this job has a Hyper-V selection.
            if (MbcHyperV.HasValue)
            {
                // This flag mixes install state with job state, so mbc_hv false matches a job on a
                // disconnected install even when that job selects Hyper-V.
                bool actual = context.IsMbcConnected && job.HasSelection(SelectionKind.HyperV);
                if (MbcHyperV.Value != actual) return false;
            }

            return true;
        }

        private bool MatchesSelection(JobConfigSnapshot job)
        {
            SelectionKind kind;
            // A selection name the vocabulary cannot resolve makes every job fail, so the whole
            // condition is false.
            if (!ScopeVocabulary.TryResolveSelection(Selection, out kind))
                return false;

            return job.HasSelection(kind);
        }

        private static bool MatchesFlag(bool? required, bool actual)
        {
            // Example: required null accepts any job; required true accepts only jobs whose flag
            // is true.
            return !required.HasValue || required.Value == actual;
        }
    }
}
