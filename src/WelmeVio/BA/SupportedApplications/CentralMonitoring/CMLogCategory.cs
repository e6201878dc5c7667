/*
 * Holds the log category name and the format strings for central monitoring log entries. The
 * static constructor loads localized replacements for the defaults. It runs before any static
 * member is first used, so BaseMessage's title and message properties always format with the
 * loaded text.
 */
using System;
using WelmeVio.Logging;
using WelmeVio.Globalization;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring
{
    [Serializable]
    public class CMLogCategory : ILogCategory
    {
        /// <summary>
        /// Both the static LogCategory and the instance Category return this value, so static
        /// callers and ILogCategory users see the same name.
        /// </summary>
        [LocalizedSettingAttribute]
        static string category = "Central Monitoring";
        ///	Mutator for message's title.
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string TitleSuccess = "{0} notification successful";
        ///	Mutator for message's title.
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string TitleError = "{0} notification failed";
        ///	Mutator for message's title.
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string TitleWarning = "{0} notification warning";
        ///	Mutator for message's title.
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string TitleMessageSent = "{0} message sent";
        ///	Mutator for message's title.
        [LocalizedSetting, LocalizedSettingVerification(1)]
        public static string TitleException = "Exception while sending {0} message";
        /// <summary>
        /// Has three placeholders: {0} is the result, {1} the message and {2} the request type.
        /// BaseMessage fills {2} first and leaves {0} and {1} for a later format call; the
        /// verification counts match one placeholder for titles and three here.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string MessageSuccess = "{2} successfully sent. Result: {0}. Message: {1}";
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string MessageError = "Sending {2} failed. Result: {0}. Message: {1}";
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string MessageWarning = "{2} message could not be sent. Retrying later. Result: {0}. Message: {1}";
        /// <summary>
        /// The job variants use the same three placeholders, but {2} is the job execution instead
        /// of the request type.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string JobCompleteMessageSuccess = "JobComplete successfully sent for job execution {2} with result {0}. Message: {1}";
        ///	Mutator for the JobCompleteMessageError text
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string JobCompleteMessageError = "JobComplete failed for job execution {2} with result {0}. Message: {1}";
        ///	Mutator for the JobCompleteMessageWarning text
        [LocalizedSetting, LocalizedSettingVerification(3)]
        public static string JobCompleteMessageWarning = "JobComplete message could not be sent for job execution {2} with result {0}. Retrying later. Message: {1}";

        public static readonly string ErrorUnhandledException = "0";
        public static readonly string ErrorMaxRetries = "1";

        static CMLogCategory()
        {
            LocalizedSettings.Load(typeof(CMLogCategory));
        }

        public static string LogCategory { get { return category; } }
        public string Category { get { return category; } }
    }
}
