/*
 * Turns the notification feed JSON into a NotificationFeed holding RuleNode trees. ParseFeed
 * checks the envelope and feed version, then hands each entry to ParseNotification, which calls
 * ParseRule; ParseRule recurses through and/or arrays and dispatches by type to one parser per
 * condition kind. Those parsers read fields through GetString, GetBool and the operator and
 * version helpers, which throw RuleParseException on malformed input. ParseFeed catches any
 * exception per notification, so a bad entry is only recorded in ParseErrors while the others are
 * kept.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Raised when a rule or notification is not usable (missing value, unknown condition type,
    // bad operator). Inside ParseFeed a failing notification is skipped and recorded in ParseErrors,
    // so one bad rule cannot discard the whole feed.
    public sealed class RuleParseException : Exception
    {
        public RuleParseException(string message)
            : base(message)
        {
        }
    }

    // Parses the feed document into typed notification rules. Recursive `and` / `or` children
    // carry their own `type`, which lets the tree hold any condition type.
    public static class RuleParser
    {
        // The highest feed version this build understands.
        public const int SupportedFeedVersion = 1;

        // Parses a whole feed document. Problems are recorded in ParseErrors rather than thrown.
        public static NotificationFeed ParseFeed(string json)
        {
            NotificationFeed feed = new NotificationFeed();

            // Blank input returns an empty feed with no error recorded.
            if (string.IsNullOrWhiteSpace(json))
                return feed;

            JObject doc;
            try
            {
                // JObject.Parse also refuses a top-level array or scalar, which ends up under the
                // same not-valid-JSON message.
                doc = JObject.Parse(json);
            }
            catch (Exception ex)
            {
                feed.ParseErrors.Add("Feed is not valid JSON: " + ex.Message);
                return feed;
            }

            // A missing version means the supported one; a present but non-integer version rejects the feed.
            int version;
            JToken versionToken = doc["version"];
            if (versionToken == null || versionToken.Type == JTokenType.Null)
            {
                version = SupportedFeedVersion;
            }
            else if (!TryReadInt(versionToken, out version))
            {
                feed.ParseErrors.Add("Feed 'version' value " + versionToken + " is not an integer; feed skipped.");
                return feed;
            }

            // Example: version 1 or "1" passes; 0 or -3 stop here; 1.0 is a Float token and was
            // already refused by TryReadInt.
            if (version < 1)
            {
                feed.ParseErrors.Add("Feed 'version' " + version + " is invalid.");
                return feed;
            }

            // A feed newer than this build must be rejected outright: the client cannot interpret
            // condition types it has never seen.
            if (version > SupportedFeedVersion)
            {
                feed.ParseErrors.Add(
                    "Feed version " + version + " is newer than this build supports (max " + SupportedFeedVersion +
                    "); notifications skipped. Update PrineRex.");
                return feed;
            }
            // Version is stored only after every check passes, so a rejected feed keeps 0.
            feed.Version = version;

            // A missing key and a non-array value both give null here.
            JArray notifications = doc["notifications"] as JArray;
            if (notifications == null)
            {
                feed.ParseErrors.Add("Feed has no 'notifications' array.");
                return feed;
            }

            foreach (JToken item in notifications)
            {
                // A non-object entry is skipped on its own without discarding the rest of the
                // feed.
                JObject notificationObject = item as JObject;
                if (notificationObject == null)
                {
                    feed.ParseErrors.Add("Skipped a notification entry that was not a JSON object.");
                    continue;
                }

                try
                {
                    feed.Notifications.Add(ParseNotification(notificationObject));
                }
                catch (Exception ex)
                {
                    // Any exception type is caught here, not only RuleParseException; SafeId names
                    // the entry even when its id is what failed.
                    feed.ParseErrors.Add("Skipped notification '" + SafeId(notificationObject) + "': " + ex.Message);
                }
            }

            return feed;
        }

        public static InProductNotification ParseNotification(JObject o)
        {
            // Text fields are null when absent; Dismissible defaults to true when missing or null,
            // and a non-boolean value throws and fails the whole notification.
            InProductNotification notification = new InProductNotification
            {
                Id = GetString(o, "id"),
                Title = GetString(o, "title"),
                Message = GetString(o, "message"),
                Link = GetString(o, "link"),
                Dismissible = GetBool(o, "dismissible") ?? true,
            };

            JToken rule = o["rule"];
            // A missing or null rule leaves Rule null instead of raising an error.
            notification.Rule = (rule == null || rule.Type == JTokenType.Null) ? null : ParseRule(rule);

            return notification;
        }

        public static RuleNode ParseRule(JToken token)
        {
            JObject o = token as JObject;
            if (o == null)
                throw new RuleParseException("Rule node must be a JSON object.");

            // and is checked before or and before type, so a node carrying several of these keys
            // becomes And and the rest are ignored.
            if (HasValue(o["and"]))
                return new LogicalNode(LogicalOperator.And, ParseChildren(o["and"], "and"));

            if (HasValue(o["or"]))
                return new LogicalNode(LogicalOperator.Or, ParseChildren(o["or"], "or"));

            string type = GetString(o, "type");
            if (type == null)
                throw new RuleParseException("Rule node has neither 'and'/'or' nor a 'type'.");

            // Type names are matched after trimming and lower-casing, so " Version " selects
            // version; the error message keeps the original text.
            switch (type.Trim().ToLowerInvariant())
            {
                case "version":
                    return ParseVersion(o);
                case "os":
                    return ParseOs(o);
                case "patch_state":
                    return ParsePatchState(o);
                case "license":
                    return ParseLicense(o);
                case "feature_config":
                    return ParseFeatureConfig(o);
                case "scoped_metric":
                    return ParseScopedMetric(o);
                default:
                    throw new RuleParseException("Unknown condition type '" + type + "'.");
            }
        }

        private static IEnumerable<RuleNode> ParseChildren(JToken arrayToken, string op)
        {
            JArray ruleArray = arrayToken as JArray;
            if (ruleArray == null)
                throw new RuleParseException("'" + op + "' must be an array of rule nodes.");

            List<RuleNode> children = new List<RuleNode>();
            // A child that fails to parse throws out through every enclosing level, so one bad
            // leaf discards the whole notification; an empty array yields a node with no children.
            foreach (JToken child in ruleArray)
            {
                children.Add(ParseRule(child));
            }

            return children;
        }

        // ─── Condition parsers ───────────────────────────────────────────────────

        private static RuleNode ParseVersion(JObject o)
        {
            // Either bound switches to the interval form and any operator or value is ignored;
            // bounds must parse as versions, so "$current_version" is not accepted here.
            if (HasValue(o["min"]) || HasValue(o["max"]))
            {
                Version min = HasValue(o["min"]) ? ParseRequiredVersion(GetString(o, "min"), "version.min") : null;
                Version max = HasValue(o["max"]) ? ParseRequiredVersion(GetString(o, "max"), "version.max") : null;
                return new VersionCondition(min, max);
            }

            ComparisonOperator op = ReadOperator(o);
            string raw = ReadRequiredValue(o);
            // The token passes validation and the raw string is kept, so it is resolved against
            // the context at each evaluation.
            ValidateVersionValue(raw, "version.value");
            return new VersionCondition(op, raw);
        }

        private static RuleNode ParseOs(JObject o)
        {
            bool? requireServer = GetBool(o, "server");

            ComparisonOperator? versionOp = null;
            Version versionValue = null;
            // The presence of the operator key, even holding JSON null, makes both operator and
            // value required.
            if (o["operator"] != null)
            {
                versionOp = ReadOperator(o);
                versionValue = ParseRequiredVersion(ReadRequiredValue(o), "os.value");
            }

            // At least one check is required, so an empty os node is refused rather than always
            // true.
            if (!requireServer.HasValue && !versionOp.HasValue)
                throw new RuleParseException("os condition requires 'server' and/or 'operator'+'value'.");

            return new OsCondition(requireServer, versionOp, versionValue);
        }

        private static RuleNode ParsePatchState(JObject o)
        {
            string patch = GetString(o, "patch");
            if (string.IsNullOrEmpty(patch))
                throw new RuleParseException("patch_state condition requires 'patch'.");

            // A missing state means applied; names are matched case-insensitively after trimming.
            string stateRaw = GetString(o, "state") ?? "applied";
            switch (stateRaw.Trim().ToLowerInvariant())
            {
                case "applied": return new PatchStateCondition(patch, PatchState.Applied);
                case "absent": return new PatchStateCondition(patch, PatchState.Absent);
                case "enabled": return new PatchStateCondition(patch, PatchState.Enabled);
                case "disabled": return new PatchStateCondition(patch, PatchState.Disabled);
                default: throw new RuleParseException("patch_state 'state' must be applied, absent, enabled, or disabled.");
            }
        }

        private static RuleNode ParseLicense(JObject o)
        {
            bool? mbcConnected = GetBool(o, "mbc_connected");

            // negate is read regardless but only affects evaluation when a capability is given,
            // and on its own does not satisfy the check below.
            bool negate = GetBool(o, "negate") ?? false;
            BACapabilities? capability = ParseOptionalCapability(GetString(o, "capability"));

            NotificationLicenseType? licenseType = ParseOptionalLicenseType(GetString(o, "license_type"));

            if (!mbcConnected.HasValue && !capability.HasValue && !licenseType.HasValue)
                throw new RuleParseException("license condition requires at least one of 'mbc_connected', 'capability', 'license_type'.");

            return new LicenseCondition(mbcConnected, capability, negate, licenseType);
        }

        private static RuleNode ParseFeatureConfig(JObject o)
        {
            // Nothing here is validated or required: with no field set the condition holds
            // whenever the install has a non-null job, and an unknown selection only shows up at
            // evaluation as no match.
            return new FeatureConfigCondition
            {
                Engine = GetString(o, "engine"),
                Destination = GetString(o, "destination"),
                Selection = GetString(o, "selection"),
                Encryption = GetBool(o, "encryption"),
                BitLocker = GetBool(o, "bitlocker"),
                Immutability = GetBool(o, "immutability"),
                DataContainer = GetBool(o, "data_container"),
                Csg = GetBool(o, "csg"),
                Shield = GetBool(o, "shield"),
                MbcHyperV = GetBool(o, "mbc_hv"),
            };
        }

        private static RuleNode ParseScopedMetric(JObject o)
        {
            // A missing or null scope means the whole install.
            Scope scope = ParseScope(o["scope"]);

            MetricType metric;
            if (!MetricTypeParser.TryParse(GetString(o, "metric"), out metric))
                throw new RuleParseException("scoped_metric requires a valid 'metric'.");

            ComparisonOperator op = ReadOperator(o);
            // Presence operators take no comparison value; descriptive values are tolerated but ignored.
            string raw = ConditionOperators.IsPresenceOperator(op) ? GetString(o, "value") : ReadRequiredValue(o);

            return new ScopedMetricCondition(scope, metric, op, raw);
        }

        // ─── Leaf parsers ────────────────────────────────────────────────────────

        private static Scope ParseScope(JToken scopeToken)
        {
            if (!HasValue(scopeToken))
                return Scope.WholeInstall;

            JObject scopeObject = scopeToken as JObject;
            if (scopeObject == null)
                throw new RuleParseException("scoped_metric 'scope' must be a JSON object.");

            // The Scope constructor trims and lower-cases each part, so blank parts mean any.
            return new Scope(GetString(scopeObject, "engine"), GetString(scopeObject, "destination"), GetString(scopeObject, "feature"));
        }

        private static ComparisonOperator ReadOperator(JObject o)
        {
            string token = GetString(o, "operator");

            ComparisonOperator op;
            // When the operator field is missing, the error message names it as "<null>".
            if (!ConditionOperators.TryParse(token, out op))
                throw new RuleParseException("Unknown or missing operator '" + (token ?? "<null>") + "'.");

            return op;
        }

        private static string ReadRequiredValue(JObject o)
        {
            string raw = GetString(o, "value");
            // Only a missing or JSON null value fails; an empty string is returned and left to the
            // caller's own checks.
            if (raw == null)
                throw new RuleParseException("Condition requires a 'value'.");

            return raw;
        }

        private static bool HasValue(JToken token)
        {
            // An absent key and a key holding JSON null both count as no value.
            return token != null && token.Type != JTokenType.Null;
        }

        private static void ValidateVersionValue(string raw, string context)
        {
            // Only the exact token, ignoring case, skips parsing; the parsed result is discarded
            // because the caller keeps the raw string.
            if (string.Equals(raw, ConditionValues.CurrentVersionToken, StringComparison.OrdinalIgnoreCase))
                return;

            Version parsed;
            if (!Version.TryParse(raw, out parsed))
                throw new RuleParseException("'" + context + "' is not a valid version: '" + raw + "'.");
        }

        private static Version ParseRequiredVersion(string raw, string context)
        {
            Version parsed;
            if (!Version.TryParse(raw, out parsed))
                throw new RuleParseException("'" + context + "' is not a valid version: '" + raw + "'.");

            return parsed;
        }

        private static BACapabilities? ParseOptionalCapability(string token)
        {
            // An empty or missing capability means no capability check.
            if (string.IsNullOrEmpty(token))
                return null;

            BACapabilities flags;
            if (!ScopeVocabulary.TryResolveCapability(token, out flags))
                throw new RuleParseException("Unknown licence capability '" + token + "'.");

            return flags;
        }

        private static NotificationLicenseType? ParseOptionalLicenseType(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;

            // Unknown is never produced here, so a rule cannot ask for it.
            switch (token.Trim().ToLowerInvariant())
            {
                case "trial": return NotificationLicenseType.Trial;
                case "subscription": return NotificationLicenseType.Subscription;
                case "perpetual": return NotificationLicenseType.Perpetual;
                default: throw new RuleParseException("Unknown licence type '" + token + "'.");
            }
        }

        // ─── Token helpers ──────────────────────────────────────────────────────

        private static string GetString(JObject o, string name)
        {
            JToken token = o[name];
            if (token == null || token.Type == JTokenType.Null)
                return null;

            // Numbers and booleans are accepted and turned into text, so 8.5 becomes "8.5"; only
            // objects and arrays are refused.
            if (token.Type == JTokenType.Object || token.Type == JTokenType.Array)
                throw new RuleParseException("Field '" + name + "' must be a simple value, not an object or array.");

            return token.ToString();
        }

        private static bool? GetBool(JObject o, string name)
        {
            JToken token = o[name];
            if (token == null || token.Type == JTokenType.Null)
                return null;

            if (token.Type == JTokenType.Boolean)
                return token.Value<bool>();

            bool parsed;
            // Strings such as "true" or "FALSE" are accepted because bool.TryParse ignores case; a
            // number such as 1 falls through to the error.
            if (token.Type == JTokenType.String && bool.TryParse(token.Value<string>(), out parsed))
                return parsed;

            throw new RuleParseException("Field '" + name + "' must be true or false.");
        }

        // Integer tokens may arrive as JSON numbers or quoted strings.
        private static bool TryReadInt(JToken token, out int value)
        {
            value = 0;
            // Example: 1 and "1" give 1; 1.5 is a Float token and fails; "99999999999" overflows
            // int and fails; on failure value is 0.
            return (token.Type == JTokenType.Integer || token.Type == JTokenType.String)
                && int.TryParse(token.Value<string>(), out value);
        }

        private static string SafeId(JObject o)
        {
            // Reads id without GetString so a malformed id cannot throw while the error message is
            // built.
            JToken id = o["id"];
            return (id == null || id.Type == JTokenType.Null) ? "<no id>" : id.ToString();
        }
    }
}
