/*
 * Exception for configuration transfer failures that can carry a web service error code and an
 * HTTP status. It formats both into a readable message through two localizable format strings.
 */
using WelmeVio.ConfigTransfer.Web;
using WelmeVio.Globalization;
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace WelmeVio.ConfigTransfer.ErrorHandling
{
    [Serializable]
    public class ConfigTransferException : Exception
    {
        [IgnoreLocalizedSetting, LocalizedSettingVerification]
        private static string lsErrorCode;

        [IgnoreLocalizedSetting, LocalizedSettingVerification]
        private static string lsStatusCode;

        public WebServiceErrorCode? ErrorCode { get; set; }
        public HttpStatusCode? StatusCode { get; set; }

        public ConfigTransferException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores only the base Exception data, so ErrorCode and StatusCode are null after
        /// deserialization.
        /// </summary>
        public ConfigTransferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Assigns the default formats first, so both fields hold a value before
        /// LocalizedSettings.Load is called for this type.
        /// </summary>
        static ConfigTransferException()
        {
            lsErrorCode = "Error code: {0}";
            lsStatusCode = "Status code: {0}";
            LocalizedSettings.Load(typeof(ConfigTransferException));
        }

        /// <summary>
        /// Appends one line per known detail. With the default formats, PairExpired and NotFound
        /// give the message followed by "Error code: PairExpired" and "Status code: NotFound". A
        /// null or Unknown error code is left out.
        /// </summary>
        public string MessageWithDetails
        {
            get
            {
                var sb = new StringBuilder(this.Message);
                if (ErrorCode != null && ErrorCode != WebServiceErrorCode.Unknown)
                {
                    sb.AppendLine();
                    sb.AppendFormat(lsErrorCode, this.ErrorCode.ToString());
                }
                if (this.StatusCode != null)
                {
                    sb.AppendLine();
                    sb.AppendFormat(lsStatusCode, this.StatusCode.ToString());
                }
                return sb.ToString();
            }
        }
    }
}
