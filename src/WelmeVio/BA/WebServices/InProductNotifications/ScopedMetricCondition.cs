using System;
using System.Globalization;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Compares one job history metric of a scope (see HistoryMetricsCalculator) with the rule's
    // value: dates against a date (UTC) or, with within_days, a number of days back from the
    // evaluation time; the version against a version or $current_version; failures against a
    // number. A metric the scope doesn't have (no matching job, never succeeded) fails every
    // comparison but not_exists.
    public sealed class ScopedMetricCondition : RuleNode
    {
        private readonly Scope scope;
        private readonly MetricType metric;
        private readonly ComparisonOperator op;
        private readonly string valueRaw;

        public ScopedMetricCondition(Scope scope, MetricType metric, ComparisonOperator op, string valueRaw)
        {
            this.scope = scope ?? Scope.WholeInstall;
            this.metric = metric;
            this.op = op;
            this.valueRaw = valueRaw;
        }

        public override bool Evaluate(NotificationEvalContext context)
        {
            ScopedMetricResult result = context.ResolveScopedMetrics(scope);
            switch (metric)
            {
                case MetricType.LastRunDate:
                    return CompareDate(result.LastRunDate, context);
                case MetricType.LastSuccessDate:
                    return CompareDate(result.LastSuccessDate, context);
                case MetricType.LastSuccessVersion:
                    return ConditionOperators.CompareVersion(result.LastSuccessVersion, op, ConditionValues.ResolveVersion(valueRaw, context));
                case MetricType.ConsecutiveFailures:
                    int target;
                    return result.State != ScopeMatchState.NoMatchingJob
                        && int.TryParse(valueRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out target)
                        && ConditionOperators.CompareInt(result.ConsecutiveFailures, op, target);
                default:
                    return false;
            }
        }

        private bool CompareDate(DateTime? actual, NotificationEvalContext context)
        {
            if (ConditionOperators.IsPresenceOperator(op))
                return ConditionOperators.ApplyPresence(actual.HasValue, op);

            if (op == ComparisonOperator.WithinDays)
            {
                int days;
                return int.TryParse(valueRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out days)
                    && ConditionOperators.WithinDays(actual, days, context.EvaluationTimeUtc);
            }

            DateTime target;
            return DateTime.TryParse(valueRaw, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out target)
                && ConditionOperators.CompareDate(actual, op, target);
        }
    }
}
