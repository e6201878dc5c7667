/*
 * Lazily created process-wide singleton that merges the progress of two jobs into one percentage.
 * Its constructor subscribes to both Progress<int> sources. Each report stores the latest percent
 * for that job and raises ProgressChanged with a freshly computed OverallProgress. ResetProgress
 * zeroes both values without raising the event; otherwise values from a previous run persist.
 */
using System;

namespace WelmeVio.BA.WebAPI.ConfigureEncryption
{
    internal sealed class ConfigureEncryptionProgressTracker
    {
        private static readonly Lazy<ConfigureEncryptionProgressTracker> instance =
            new Lazy<ConfigureEncryptionProgressTracker>(() => new ConfigureEncryptionProgressTracker());

        public static ConfigureEncryptionProgressTracker Instance => instance.Value;

        private ConfigureEncryptionProgressTracker()
        {
            ProgressConfigureEncryptionInParentJob.ProgressChanged += ProgressConfigureEncryptionInParentJobOnProgressChanged;
            ProgressConfigureEncryptionInDependentJob.ProgressChanged += ProgressConfigureEncryptionInDependentJobOnProgressChanged;
        }

        public EventHandler<ConfigureEncryptionEventArgs> ProgressChanged;

        public void ResetProgress()
        {
            percentInParentJob = 0;
            percentInDependentJob = 0;
        }

        public Models.ConfigureEncryptionProgress OverallProgress
        {
            get
                {
                    // The parent job weighs 0.9 and the dependent job 0.1, and the sum is rounded
                    // by Convert.ToInt32 (to even) and capped at 100. E.g. parent 50 with
                    // dependent 100 gives 45 + 10 = 55, and parent 55 with dependent 0 gives 49.5,
                    // which rounds to 50.
                    return new Models.ConfigureEncryptionProgress(Math.Min(Convert.ToInt32(
                        percentInParentJob * ParentJobProgressWeight + percentInDependentJob * DependentJobProgressWeight), 100));
                }
        }

        private int percentInParentJob;
        private int percentInDependentJob;
        private const double ParentJobProgressWeight = 0.9;
        private const double DependentJobProgressWeight = 1 - ParentJobProgressWeight;

        /// <summary>
        /// Progress&lt;int&gt; raises ProgressChanged through the SynchronizationContext captured
        /// when it is constructed (here, at singleton creation), so handlers may run after Report
        /// returns.
        /// </summary>
        public Progress<int> ProgressConfigureEncryptionInParentJob = new Progress<int>();

        public Progress<int> ProgressConfigureEncryptionInDependentJob = new Progress<int>();

        private void ProgressConfigureEncryptionInParentJobOnProgressChanged(object sender,  int e)
        {
            percentInParentJob = e;
            NotifyAboutProgressChanged();
        }

        private void ProgressConfigureEncryptionInDependentJobOnProgressChanged(object sender, int e)
        {
            percentInDependentJob = e;
            NotifyAboutProgressChanged();
        }

        private void NotifyAboutProgressChanged()
        {
            ProgressChanged?.Invoke(this, new ConfigureEncryptionEventArgs(OverallProgress));
        }
    }
}
