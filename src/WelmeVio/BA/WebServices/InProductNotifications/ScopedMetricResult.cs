using System;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    /// <summary>
    /// The job history metrics of one scope: whether any job matched and succeeded, when the
    /// latest run and the latest success started (UTC), how many failures lead the history, and
    /// the version that ran the latest success, looked up only when asked for.
    /// </summary>
    public class ScopedMetricResult
    {
        public static readonly ScopedMetricResult NoMatchingJob = new ScopedMetricResult { State = ScopeMatchState.NoMatchingJob };

        private Func<Version> lastSuccessVersionResolver;
        private Version lastSuccessVersion;
        private bool lastSuccessVersionResolved;

        public ScopeMatchState State { get; set; }

        public DateTime? LastRunDate { get; set; }

        public DateTime? LastSuccessDate { get; set; }

        public int ConsecutiveFailures { get; set; }

        public void SetLastSuccessVersionResolver(Func<Version> resolver)
        {
            lastSuccessVersionResolver = resolver;
            lastSuccessVersionResolved = false;
            lastSuccessVersion = null;
        }

        /// <summary>
        /// Null where nothing succeeded or the run's version is not known.
        /// </summary>
        public Version LastSuccessVersion
        {
            get
            {
                if (!lastSuccessVersionResolved && lastSuccessVersionResolver != null)
                {
                    lastSuccessVersion = lastSuccessVersionResolver();
                    lastSuccessVersionResolved = true;
                }
                return lastSuccessVersion;
            }
        }
    }
}
