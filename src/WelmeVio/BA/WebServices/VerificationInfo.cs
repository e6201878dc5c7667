/*
 * Captures backup verification statistics from the shared history singleton when GetCurrent builds
 * an instance.
 */
namespace WelmeVio.BA.WebServices
{
    public class VerificationInfo
    {
        private WelmeVio.BA.BackupVerification.VerificationStats[] verificationStats;

        private VerificationInfo()
        {
            Init();
        }

        /// <summary>
        /// Each call makes a new instance, so AllVerificationStats is read afresh.
        /// </summary>
        public static VerificationInfo GetCurrent()
        {
            return new VerificationInfo();
        }

        public WelmeVio.BA.BackupVerification.VerificationStats[] VerificationStats
        {
            get
            {
                return verificationStats;
            }
        }

        private void Init()
        {
            // Read only once, at construction; the getter never re-queries the history.
            this.verificationStats = BackupVerification.BackupVerificationHistory.Instance.AllVerificationStats;
        }

    }
}
