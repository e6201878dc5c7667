/*
 * Answers licensing questions for the application from a lazily created, persisted settings
 * singleton. Trial answers merge the primary product's trial state with an evaluation period that
 * MopManager reports only when MSPHelper says the install is MBC. Backup-care answers weigh an MSP
 * subscription, the upgrade protection expiry, trial days and beta limits in a fixed order. The
 * two stored flags suppress repeat trial emails. Callers first use GetTrialEmailIfNecessary, send
 * the mail, then call MarkEmailAsSent with the isExpiry value it returned, which saves the flags.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.Settings;
using WelmeVio.Web.Mail;

namespace WelmeVio.BA.Licensing
{
    [Serializable]
    [ClassSetting( ClassSectionType.General )]
    public class BAProductManager : SettingsBase
    {
        /// <summary>
        /// Created on the first GetInstance call and returned to every later caller.
        /// </summary>
        private static BAProductManager StaticInstance;
        //Initialise bool with false.
        [ SettingAttribute ]
        private bool haveSentWarning =
#pragma warning disable 612, 618
            default( bool );
#pragma warning restore 612, 618
        //Initialise bool with false.
        [ SettingAttribute ]
        private bool haveSentExpiryNotice =
#pragma warning disable 612, 618
            default( bool );
#pragma warning restore 612, 618

        private BAProductManager()
        {
            // Used only on the GetInstance path; the deserialization constructor leaves loading to
            // the base.
            LoadSettings();
        }

        public BAProductManager( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public static BAProductManager GetInstance()
        {
            if( StaticInstance == null )
            {
                StaticInstance = new BAProductManager();
            }

            return StaticInstance;
        }

        public bool IsInTrialNotEvaluation
        {
            get
            {
                Product product = GetPrimaryProduct();

                return product.IsAvailable && product.IsInTrial;
            }
        }

        public bool? IsMBC
        {
            get
            {
                // Compares the primary key against one fixed key string.
                bool primaryProductIsMBCKeyProduct = ProductManager.GetInstance().PrimaryProductKey == "9223372036854775807";
                bool mspIsMBC = MSPHelper.GetInfo().IsMBC;

                // Gives a definite answer only when the key check and MSPHelper agree; for
                // example, a matching key with MSPHelper reporting not MBC yields null.
                return primaryProductIsMBCKeyProduct == mspIsMBC ? primaryProductIsMBCKeyProduct : (bool?)null;
            }
        }

        public bool IsInTrial
        {
            get { return IsInTrialNotEvaluation || IsInEvaluationPeriod; }
        }

        private bool IsInEvaluationPeriod
        {
            // All the evaluation members consult MopManager only when MSPHelper.GetIsMBC is true;
            // otherwise they report false.
            get { return MSPHelper.GetIsMBC() && MopManager.RemotableInstance.IsInEvaluationPeriod; }
        }

        private bool IsEvaluationExpired
        {
            get { return MSPHelper.GetIsMBC() && MopManager.RemotableInstance.IsEvaluationExpired; }
        }

        private bool IsEvaluationInWarningPeriod
        {
            get { return MSPHelper.GetIsMBC() && MopManager.RemotableInstance.IsEvaluationInWarningPeriod; }
        }

        private int DaysLeftInEvaluationPeriod
        {
            // Uses -1 to mean no evaluation, the same sentinel DaysLeftInTrialNotEvaluation uses.
            get { return MSPHelper.GetIsMBC() ? MopManager.RemotableInstance.DaysLeftInEvaluationPeriod : -1; }
        }

        public bool IsTrialExpiredNotEvaluation
        {
            get
            {
                Product product = GetPrimaryProduct();

                // A trial product that is no longer available is treated as an expired trial.
                return !product.IsAvailable && product.IsInTrial;
            }
        }

        public bool IsTrialExpired
        {
            get { return IsTrialExpiredNotEvaluation || IsEvaluationExpired; }
        }

        public bool IsInTrialWarningPeriod
        {
            get { return IsInTrialWarningPeriodNotEvaluation || IsEvaluationInWarningPeriod; }
        }

        public bool IsInTrialWarningPeriodNotEvaluation
        {
            get
            {
                Product product = GetPrimaryProduct();

                // Needs the specific warning status as well as the trial flag.
                return product.Status == ProductStatus.InTrialAndAvailableWarning && product.IsInTrial;
            }
        }

        public int DaysLeftInTrialNotEvaluation
        {
            get
            {
                Product product = GetPrimaryProduct();

                if( product.IsInTrial )
                {
                    return product.NumDaysLeft;
                }

                return -1;
            }
        }

        public int DaysLeftInTrial
        {
            // An active evaluation takes precedence over the product trial's day count.
            get { return IsInEvaluationPeriod ? DaysLeftInEvaluationPeriod : DaysLeftInTrialNotEvaluation; }
        }

        public DateTime TrialExpiryDateTime
        {
            get
            {
                Product product = GetPrimaryProduct();

                if( product.IsInTrial )
                {
                    return product.ExpiryDateTime;
                }

                // MinValue signals that the primary product is not a trial.
                return DateTime.MinValue;
            }
        }

        public bool HasBackupCareTrialOrBetaOrSubscription( bool allowExpired = false )
        {
            // Passes allowExpired, which defaults to false, to both checks, so by default this is
            // stricter than calling HasValidSubscription directly, whose default is true.
            return HasBackupCareTrialOrBeta( allowExpired ) || HasValidSubscription( allowExpired );
        }

        public bool HasValidSubscription( bool allowExpiredSubscription = true )
        {
            if( !MSPHelper.GetInfo().IsMSP )
            {
                return false;
            }

            if( allowExpiredSubscription )
            {
                // When expiry is allowed, being MSP is enough and the key is not consulted.
                return true;
            }

            string key = ProductManager.GetInstance().PrimaryProductKey;

            if( key == null )
            {
                return false;
            }

            return !ActivationManager.GetInstance().IsExpired( key );
        }

        public bool HasBackupCareTrialOrBeta( bool allowExpiredBackupCare )
        {
            BackupCareLicenseType licenseType;
            int expiresIn;

            // For MSP installs licenseType always comes back as Subscription, so this method
            // returns false for them.
            GetBackupCareExpiry( out expiresIn, out licenseType );

            if( licenseType == BackupCareLicenseType.Subscription )
            {
                // If caller cares about subscription definition, we can change that
                return false;
            }

            // A non-negative count from upgrade protection, trial days or the beta cap is enough.
            if( expiresIn >= 0 )
            {
                return true;
            }

            if( BetaVersion.Instance.IsBetaAvailable )
            {
                return true;
            }

            // Expired upgrade protection counts only if the caller allows it and no trial days
            // replaced the type.
            if( allowExpiredBackupCare && licenseType == BackupCareLicenseType.BackupCare )
            {
                return true;
            }

            return false;
        }


        public void GetBackupCareExpiry( out int daysRemaining )
        {
            BackupCareLicenseType licenseType;
            GetBackupCareExpiry( out daysRemaining, out licenseType );
        }

        public void GetBackupCareExpiry( out int daysRemaining, out BackupCareLicenseType licenseType )
        {
            bool expiredLicense;
            GetBackupCareExpiry( out daysRemaining, out licenseType, out expiredLicense );
        }

        public void GetBackupCareExpiry( out int daysRemaining, out BackupCareLicenseType licenseType, out bool hasExpiredBackupCare )
        {
            hasExpiredBackupCare = false;
            // Passing true means any MSP install is treated as subscribed here.
            bool hasSubscription = HasValidSubscription( true );

            // Take the subscription (which isn't regarded as a trial in BA)
            // over the License Suite Protection Plan, which is more like a trial in this context, but since
            // it is an independent thing, it could be both a trial and a subscription
            DateTime expiryDate = hasSubscription
                ? ActivationManager.GetInstance().ExpirationDate( ProductManager.GetInstance().PrimaryProductKey ).ToUniversalTime()
                : ProductManager.GetInstance().UpgradeProtectionExpiry;

            // MinValue means no expiry date is known, so trial days are used instead.
            if( expiryDate != DateTime.MinValue )
            {
                TimeSpan difference = DateTimeEx.SafeSubtract( expiryDate, DateTimeEx.UtcNow.Date );

                // The +1 counts today as a remaining day, and the cast truncates toward zero. An
                // expiry equal to today's date gives 1, yesterday gives 0, and two days ago gives
                // -1.
                daysRemaining = ( int )( difference.TotalDays + 1 );
                licenseType = hasSubscription ? BackupCareLicenseType.Subscription : BackupCareLicenseType.BackupCare;

                if( daysRemaining < 0 )
                {
                    hasExpiredBackupCare = true;

                    // Once the expiry has passed, an active trial or evaluation replaces the
                    // count. The expired flag stays true either way, and -1 from DaysLeftInTrial
                    // keeps the negative count.
                    int daysLeftInTrial = DaysLeftInTrial;

                    if( daysLeftInTrial >= 0 )
                    {
                        daysRemaining = daysLeftInTrial;
                        licenseType = hasSubscription ? BackupCareLicenseType.Subscription : BackupCareLicenseType.Trial;
                    }
                }
            }
            else
            {
                daysRemaining = DaysLeftInTrial;
                licenseType = hasSubscription ? BackupCareLicenseType.Subscription : BackupCareLicenseType.Trial;

                // Neither trial nor subscription means there is no license at all.
                if( daysRemaining == -1 && !hasSubscription )
                {
                    licenseType = BackupCareLicenseType.None;
                }
            }

            // Beta limits apply to every type except None. An expired beta forces -1, and an
            // available beta caps the count, so 30 days with 10 beta days left becomes 10.
            if( licenseType != BackupCareLicenseType.None )
            {
                if( BetaVersion.Instance.IsBetaExpired )
                {
                    daysRemaining = -1;
                }
                else if( BetaVersion.Instance.IsBetaAvailable )
                {
                    if( daysRemaining > BetaVersion.Instance.BetaDaysLeft )
                    {
                        daysRemaining = BetaVersion.Instance.BetaDaysLeft;
                    }
                }
            }
        }

        internal bool HaveSentExpiryNotice
        {
            // Both flags count only while in trial, so leaving the trial makes them read false
            // without clearing the stored values.
            get { return IsInTrial && haveSentExpiryNotice; }
        }

        internal bool HaveSentWarning
        {
            get { return IsInTrial && haveSentWarning; }
        }

        private Product GetPrimaryProduct()
        {
            Product product = ProductManager.GetInstance().PrimaryProduct;

            if( product != null )
            {
                return product;
            }

            // No primary product leads to a fallback named after the localized Trial value. It is
            // built from the trial activation code's suite and capabilities, or from the current
            // suite with no capabilities, so callers never receive null.
            string temporaryName = LocalizedEnums.ToString( BAProductType.Trial );
            ILicenseCode trialLicenseCode = TrialManager.GetInstance().TrialActivationCode;

            if( trialLicenseCode != null )
            {
                return new Product( null, new ProductType( trialLicenseCode.ProductSuite, trialLicenseCode.Capabilities ), temporaryName );
            }
            
            return new Product( null, new ProductType( BALicenseManager.CurrentBAProductSuite, 0u ), temporaryName );
        }

        public MailContent GetTrialEmailIfNecessary( out bool isExpiry )
        {
            isExpiry = false;

            // When both are due, the expiry notice wins and the warning is not sent in the same
            // call.
            bool sendExpiry = IsTrialExpired && !HaveSentExpiryNotice;
            bool sendWarning = IsInTrialWarningPeriod && !HaveSentWarning;

            if( !sendExpiry && !sendWarning )
            {
                // Null means there is nothing to send, and MarkEmailAsSent should not follow.
                return null;
            }

            // bodyHTML is never assigned, so only plain text content is produced.
            string subject = null, bodyPlainText = null, bodyHTML = null;

            if( sendExpiry )
            {
                subject = string.Format(
                    WelmeVio.BA.BackupJobs.JobServiceStrings.lsTrialExpiredSubject, Environment.MachineName );

                bodyPlainText = string.Format(
                    WelmeVio.BA.BackupJobs.JobServiceStrings.lsTrialExpiredMessagePlain,
                        Environment.MachineName );

                isExpiry = true;
            }
            else if( sendWarning )
            {
                subject = string.Format(
                    WelmeVio.BA.BackupJobs.JobServiceStrings.lsTrialWarningSubject, Environment.MachineName );

                bodyPlainText = string.Format(
                    WelmeVio.BA.BackupJobs.JobServiceStrings.lsTrialWarningMessagePlainFormat,
                        Environment.MachineName, DaysLeftInTrial );
            }

            MailContent returnValue = new MailContent();
            returnValue.Subject = subject;
            returnValue.PlainTextBody = bodyPlainText;
            returnValue.HTMLBody = bodyHTML;

            return returnValue;
        }

        public void MarkEmailAsSent( bool isExpiry )
        {
            if( isExpiry )
            {
                haveSentExpiryNotice = true;
            }

            // The warning flag is set in both cases, so no warning follows an expiry notice.
            haveSentWarning = true;

            // Persists the flags so the same email is not generated again.
            SaveSettings();
        }
    }
}
