using System;
using System.Linq;
using System.Linq.Expressions;

using WelmeVio.Logging;

namespace WelmeVio.BA
{
    /// <summary>
    /// The notifications logging category.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable]
    public class NotificationsLC : ILogCategory
    {
        /// <summary>
        /// The category name is a localized setting loaded by the static constructor, so the shown
        /// default may be replaced at type load.
        /// </summary>
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Notifications";
        #region ILogCategory Members
        /// <summary>
        /// Gets the category the name.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get { return category; } }
        #endregion
        /// <summary>
        /// Message ID for reporting the failure to send an email.
        /// </summary>
        public readonly string ErrorSendingReport = "ReportNotSent";

        /// <summary>
        /// Loading runs once per type, before first use, and overwrites the static fields marked
        /// for localization.
        /// </summary>
        static NotificationsLC(){WelmeVio.Globalization.LocalizedSettings.Load(typeof(NotificationsLC));}
    }

    // --------------------
    /// <summary>
    /// The Executor logging category.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable] public class ExecutorLC : ILogCategory
    {
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Executor";
        #region ILogCategory Members
        /// <summary>
        /// Gets the category the name.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get { return category; } }
        #endregion
        static ExecutorLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(ExecutorLC)); }
    }

    // --------------------
    /// <summary>
    /// The Jobs logging category.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable] public class JobsLC : ILogCategory
    {
        /// <summary>
        /// Message IDs are strings unique only within this category; the same "1" also appears in
        /// IOLC and ServicesLC.
        /// </summary>
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Jobs";
        #region ILogCategory Members
        /// <summary>
        /// Gets the category the name.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get { return category; } }
        #endregion
        /// <summary>
        /// Message ID for reporting the failure of the prescript.
        /// </summary>
        public readonly string ErrorRunningPrescript = "1";

        /// <summary>
        /// Message ID for reporting the failure of the postscript.
        /// </summary>
        public readonly string ErrorRunningPostscript = "2";

        /// <summary>
        /// Message ID for reporting the failure to connect to network logins.
        /// </summary>
        public readonly string ErrorConnectingNetworkLogins = "3";

        /// <summary>
        /// Message ID for reporting the failure to disconnect from the network logins.
        /// </summary>
        public readonly string ErrorDisconnectingNetworkLogins = "4";

        /// <summary>
        /// Message ID for reporting the failure to fire the OnJobsChanged event.
        /// </summary>
        public readonly string ErrorFiringOnJobsChanged = "5";

        /// <summary>
        /// Message ID for reporting the failure to find the job by name.
        /// </summary>
        public readonly string ErrorJobNotFound = "6";

        /// <summary>
        /// Message ID for reporting the failure to kill off backup processes.
        /// </summary>
        public readonly string CannotKillProcesses = "7";

        /// <summary>
        /// Message ID for reporting the failure to find a report model.
        /// </summary>
        public readonly string ErrorReportNotFound = "8";

        /// <summary>
        /// Message ID for reporting the failure to generate a report.
        /// </summary>
        public readonly string ErrorGeneratingReports = "9";

        /// <summary>
        /// Message ID for reporting the failure to clean dependency.
        /// </summary>
        public readonly string ErrorCleaningDependency = "10";

        /// <summary>
        /// Message ID for reporting the failure to add to database.
        /// </summary>
        public readonly string ErrorAddingToDatabase = "11";
        static JobsLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(JobsLC)); }
    }

    // --------------------
    /// <summary>
    /// The IO logging category.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable]
    public class IOLC : ILogCategory
    {
        /// <summary>
        /// The default category text is "Services", the same as ServicesLC, so the two read alike
        /// in logs unless localized differently.
        /// </summary>
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Services";
        #region ILogCategory Members
        /// <summary>
        /// Gets the category the name.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get { return category; } }
        #endregion
        /// <summary>
        /// Message ID for reporting the failure to determine the PDC for a given domain.
        /// </summary>
        public readonly string CouldntFindPDCForDomain = "1";
        static IOLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(IOLC)); }
    }

    // --------------------
    /// <summary>
    /// The Services logging category.
    /// </summary>
    [global::WelmeVio.Settings.SettingContext("Logging category, used for some event messages", "")]
    [Serializable]
    public class ServicesLC : ILogCategory
    {
        [global::WelmeVio.Globalization.LocalizedSetting]
        private static string category = "Services";

        #region ILogCategory Members
        /// <summary>
        /// Gets the category the name.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get { return category; } }
        #endregion

        /// <summary>
        /// Message ID for reporting that the services are already running.
        /// </summary>
        public readonly string ErrorServicesAlreadyRunning = "1";

        /// <summary>
        /// Message ID for reporting connection issues to the service.
        /// </summary>
        public readonly string ErrorInternalServiceIssue = "2";
        static ServicesLC() { WelmeVio.Globalization.LocalizedSettings.Load(typeof(ServicesLC)); }
    }
}
