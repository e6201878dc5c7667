/*
 * Builds the form-encoded request body for central monitoring messages and keeps unsent messages
 * in a file-backed backlog. WriteToStream sets the shared _writer and calls WriteMessageToStream,
 * which writes the credential portion, then the common parameters, then the subclass payload from
 * WritePayloadToStream. The writer is cleared afterwards, so the instance WriteParameter writes
 * only during that call. CMBacklogItem renders a live message to a string and removes the account
 * ID and key from the front before saving. It keeps those two values in encrypted settings and
 * puts them back when the item is loaded or turned into a JobBacklogMessage.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.BA.Licensing;
using WelmeVio.Licensing;
using WelmeVio.Preferences;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring {
    [DataContract]
    public abstract class BaseMessage {

        /// <summary>
        /// All message instances share this counter, and an id only tells messages apart in the
        /// logs.
        /// </summary>
        private static int _nextId = 0;
        private const int MaxId = 1000000;

        /// <summary>
        /// These are the field names written into the request body; CMBacklogItem also searches
        /// saved text for AccountIDParameter and ProductKeysParameter, so renaming them changes how
        /// backlog data is split and rejoined.
        /// </summary>
        public static readonly string AccountIDParameter = "accountID";
        public static readonly string AuthorizationKeyParameter = "authKey";
        public static readonly string ProductKeysParameter = "productKeys";
        public static readonly string RequestTypeParameter = "request";
        public static readonly string InstallationIDParameter = "installID";
        public static readonly string OrganizationNameParameter = "organizationName";
        public static readonly string ComputerNameParameter = "computerName";
        public static readonly string JobKeyParameter = "jobKey";
        public static readonly string JobNameParameter = "jobName";
        public static readonly string ReportDataParameter = "reportData";
        public static readonly string ReportHtmlParameter = "reportHtml";
        public static readonly string IsSuspendedParameter = "IsSuspended";
        public static readonly string IsSubscribedParameter = "IsSubscribed";
        public static readonly string NextRunDateParameter = "NextRunDate";
        public static readonly string ProtocolVersionParameter = "ProtocolVersion";
        public static readonly string BAaaSParameter = "BAaaS";

        /// <summary>
        /// MessageVersion reports this value, which is separate from _protocolVersion;
        /// WriteMessageToStream sends _protocolVersion as the ProtocolVersion field.
        /// </summary>
        private const string CURRENT_MESSAGE_VERSION = "6.0";

        private int _id;
        protected string _protocolVersion = "2";
        /// <summary>
        /// Each message copies these from CMServices when it is built, and they are public fields,
        /// so a caller can change them for one message without touching the shared defaults.
        /// </summary>
        public int RequestRetryMaxInterval = CMServices.RequestRetryMaxInterval;
        public int RetryShortInterval = CMServices.RequestRetryShortInterval;
        public int RetryMaxAttempts = CMServices.RequestRetryMaxAttempts;

        /// <summary>
        /// This is non-null only while WriteToStream runs; the instance WriteParameter writes here
        /// and does nothing while it is null.
        /// </summary>
        protected StreamWriter _writer;

        /// <summary>
        /// The constructor makes a message non-persistable and discardable by default; subclasses
        /// change this through these protected fields or by overriding the properties.
        /// </summary>
        protected bool _isPersistable;
        protected bool _isDiscardable;

        /// <summary>
        /// A non-null value replaces what the getter would otherwise look up, and an empty string
        /// still counts as forced.
        /// </summary>
        private string forcedProductKeys;
        private string forcedInstallationGUID;

        protected BaseMessage() {
            // The increment is atomic, so concurrent constructors get distinct values; for
            // example, with _nextId at 41 this message gets 42.
            _id = Interlocked.Increment(ref _nextId);

            _isPersistable = false;
            _isDiscardable = true;

            // This is just here to prevent _nextId getting to big for an int.  We reset it back to 0.  Since we guarantee no
            // single application will send more than MaxID at a time, this is safe.  We don't really need unique IDs, it is just
            // a convienence for allowing us to ID and find messages in the logs.
            Interlocked.CompareExchange(ref _nextId, 0, MaxId);
        }

        public int Id {
            get { return _id; }
        }

        public virtual bool IsPersistable {
            get { return _isPersistable; }
        }

        public virtual string MessageVersion {
            get { return CURRENT_MESSAGE_VERSION; }
        }

        /// <summary>
        /// Joins every non-empty product key from ProductManager with ';', so keys "A", "" and "B"
        /// give "A;B" and no keys give an empty string; a value set through the setter is returned
        /// instead.
        /// </summary>
        public virtual string ProductKeys {
            get {
                if (forcedProductKeys != null)
                    return forcedProductKeys;

                ProductManager licence = ProductManager.GetInstance();

                Product[] products = licence.Products;
                System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
                foreach (Product product in products)
                {
                    if (!string.IsNullOrEmpty(product.ProductKey))
                    {
                        keys.Add(product.ProductKey);
                    }
                }
                return string.Join(";", keys.ToArray());
            }
            set {
                forcedProductKeys = value;
            }
        }

        /// <summary>
        /// Some messages need to send an already minted guid saved in the job profiles for consistency
        /// </summary>
        public virtual string InstallationGUID {
            get {
                if (forcedInstallationGUID != null)
                    return forcedInstallationGUID;

                // Without a forced value, the GUID comes from the shared preferences.
                return BasicPreferences.GetInstance().InstallationGuid;
            }
            set {
                forcedInstallationGUID = value;
            }
        }

        protected virtual void WritePayloadToStream(string accountID, string authKey, string organizationName) { }

        /// <summary>
        /// Uses _writer directly, so it must run from WriteToStream. The credential portion comes
        /// first because it is the only part without a leading '&amp;', and CMBacklogItem cuts
        /// saved text at the productKeys field written right after it.
        /// </summary>
        protected virtual void WriteMessageToStream(string accountID, string authKey, string organizationName) {
            _writer.Write(ComposeAccountCredentialPortion(accountID, authKey));
            WriteParameter(ProductKeysParameter, ProductKeys);
            WriteParameter(RequestTypeParameter, RequestType);
            WriteParameter(InstallationIDParameter, InstallationGUID);
            WriteParameter(OrganizationNameParameter, organizationName);
            WriteParameter(ComputerNameParameter, Environment.MachineName);
            WriteParameter(ProtocolVersionParameter, _protocolVersion);
            // IsMSP is sent as bool.ToString, which gives "True" or "False".
            WriteParameter(BAaaSParameter, MSPHelper.GetInfo().IsMSP.ToString());

            // The payload goes last, so subclass fields follow the common ones.
            WritePayloadToStream(accountID, authKey, organizationName);
        }

        /// <summary>
        /// Builds "accountID=&lt;id&gt;&amp;authKey=&lt;key&gt;" with both values URL-encoded, so
        /// an ID of "a b" becomes "accountID=a+b&amp;authKey=..."; CMBacklogItem also uses this as
        /// the prefix when restoring stripped data.
        /// </summary>
        public static string ComposeAccountCredentialPortion(string accountID, string authKey) {
            using (Stream stream = new MemoryStream()) {
                using (StreamWriter writer = new StreamWriter(stream)) {
                    writer.Write(AccountIDParameter);
                    writer.Write("=");
                    writer.Write(HttpUtility.UrlEncode(accountID));
                    WriteParameter(writer, AuthorizationKeyParameter, authKey);
                    // The flush must come before the rewind, otherwise buffered text would not be
                    // in the stream yet and the read would come back short.
                    writer.Flush();

                    stream.Seek(0L, SeekOrigin.Begin);

                    using (StreamReader reader = new StreamReader(stream)) {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The finally clears _writer even when a write throws, so a later instance WriteParameter
        /// call writes nothing instead of into the caller's stream.
        /// </summary>
        public void WriteToStream(StreamWriter writer, string accountID, string authKey, string organizationName) {
            _writer = writer;
            try {
                WriteMessageToStream(accountID, authKey, organizationName);
            } finally {
                _writer = null;
            }
        }

        public virtual string RequestType {
            // Defaults to the runtime class name, so each subclass sends its own type name as the
            // request field and uses it in its log titles unless it overrides this.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Emits one empty Condition element that carries code, message and severity as attributes.
        /// </summary>
        protected void WriteCondition(XmlWriter writer, int code, string message, int severity) {
            writer.WriteStartElement("Condition");
            writer.WriteAttributeString("code", code.ToString());
            writer.WriteAttributeString("message", message);
            writer.WriteAttributeString("severity", severity.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one element named fieldName. Null and empty strings become a single space.
        /// Strings containing any of &lt; &gt; " ' / &amp; ; go into CDATA, and other strings are
        /// escaped text. A DateTime becomes its seconds after DateTimeEx.MIN_UNIX_TIME_UTC, with
        /// MinValue or any time not after that point giving "0". A TimeSpan becomes its total
        /// seconds, e.g. "90" for a minute and a half.
        /// </summary>
        protected void WriteField(XmlWriter writer, string fieldName, object data) {
            writer.WriteStartElement(fieldName);
            try {
                if (data == null) {
                    writer.WriteString(" ");
                } else if (data is string) {
                    string str = (string)data;
                    if (string.Empty == str) {
                        writer.WriteString(" ");
                    } else {
                        //  Only write cdata for strings that contain possible XML
                        if (str.IndexOfAny(new char[] { '<', '>', '"', '\'', '/', '&', ';' }) >= 0) {
                            writer.WriteCData(str);
                        } else {
                            writer.WriteString(str);
                        }
                    }
                } else if (data is DateTime) {
                    DateTime datetimeValue = (DateTime)data;
                    if (datetimeValue == DateTime.MinValue) {
                        writer.WriteString("0");
                    } else {
                        TimeSpan unixTimeUTC = datetimeValue.ToUniversalTime() - DateTimeEx.MIN_UNIX_TIME_UTC;
                        if (unixTimeUTC.TotalSeconds > 0) {
                            writer.WriteString(unixTimeUTC.TotalSeconds.ToString());
                        } else {
                            writer.WriteString("0");
                        }
                    }
                } else if (data is TimeSpan) {
                    TimeSpan span = (TimeSpan)data;
                    writer.WriteString(span.TotalSeconds.ToString());
                } else {
                    writer.WriteString(data.ToString());
                }
            } finally {
                // The element is closed and a newline added even if writing the value throws, so
                // the XML stays balanced.
                writer.WriteEndElement();

                writer.WriteWhitespace("\n");
            }
        }

        /// <summary>
        /// This static form serves writers outside a message instance, such as
        /// ComposeAccountCredentialPortion.
        /// </summary>
        protected static void WriteParameter(StreamWriter writer, string parameterName, string parameterValue) {
            WriteUrlEncodedParameter(writer, parameterName, HttpUtility.UrlEncode(parameterValue));
        }

        protected void WriteParameter(string parameterName, string parameterValue) {
            WriteUrlEncodedParameter(_writer, parameterName, HttpUtility.UrlEncode(parameterValue));
        }

        /// <summary>
        /// Expects an already encoded value. A null writer writes nothing, and a null or empty
        /// value still writes "&amp;name=", so the field is present but blank.
        /// </summary>
        protected static void WriteUrlEncodedParameter(StreamWriter writer, string parameterName, string parameterValue) {
            if (writer != null) {
                writer.Write("&");
                writer.Write(parameterName);
                writer.Write("=");
                if (!string.IsNullOrEmpty(parameterValue)) {
                    writer.Write(parameterValue);
                }
            }
        }

        /// <summary>
        /// Uses the same conversion as WriteField does for DateTime but returns the string: a time
        /// 60 seconds after DateTimeEx.MIN_UNIX_TIME_UTC gives "60", and DateTime.MinValue gives
        /// "0".
        /// </summary>
        protected string CMFormatDateTime(DateTime dt) {

            string formattedTime = "0";
            if (dt != DateTime.MinValue) {
                TimeSpan unixTimeUTC = dt.ToUniversalTime() - DateTimeEx.MIN_UNIX_TIME_UTC;
                if (unixTimeUTC.TotalSeconds > 0) {
                    formattedTime = unixTimeUTC.TotalSeconds.ToString();
                }
            }

            return formattedTime;
        }

        public virtual string TitleSuccess {
            get { return String.Format(CMLogCategory.TitleSuccess, RequestType); }
        }

        public virtual string TitleError {
            get { return String.Format(CMLogCategory.TitleError, RequestType); }
        }

        public virtual string TitleWarning {
            get { return String.Format(CMLogCategory.TitleWarning, RequestType); }
        }

        public virtual string MessageSuccess {
            // Only {2} is filled here, because passing the literal "{0}" and "{1}" keeps those
            // placeholders. With the default text, a request type Foo gives "Foo successfully
            // sent. Result: {0}. Message: {1}", ready for a second String.Format with the result
            // and message.
            get { return String.Format(CMLogCategory.MessageSuccess, "{0}", "{1}", RequestType); }
        }

        public virtual string MessageError {
            get { return String.Format(CMLogCategory.MessageError, "{0}", "{1}", RequestType); }
        }

        public virtual string MessageWarning {
            get { return String.Format(CMLogCategory.MessageWarning, "{0}", "{1}", RequestType); }
        }

        /// <summary>
        /// Message is discardable if a request will be processed within a certain time from the time it was requested, or if only the latest report send will count
        /// </summary>
        public virtual bool IsDiscardable {
            get {
                return _isDiscardable;
            }
        }
    }

    /// <summary>
    /// One backlog entry, stored in the machine-level "CMBacklog" file store and keyed by message
    /// Id; it holds either a live message or that message's saved form-encoded text.
    /// </summary>
    [Serializable]
    [WelmeVio.Settings.ClassSetting(
        WelmeVio.Settings.ClassSectionType.Machine,
        WelmeVio.Serialization.Stores.StoreType.File,
        "CMBacklog",
        false)]
    internal class CMBacklogItem : WelmeVio.Settings.SettingsBase {
        [WelmeVio.Settings.KeySetting]
        private int _id;

        [WelmeVio.Settings.NonSetting]
        private BaseMessage _message; // If non-null, this represents the live message object

        /// <summary>
        /// Stored without the leading credential portion; that part is kept in the two encrypted
        /// fields below.
        /// </summary>
        [WelmeVio.Settings.Setting]
        private string _messageData = string.Empty;

        [WelmeVio.Settings.Setting]
        private bool _isMessageDiscardable = true;

        [WelmeVio.Settings.EncryptedSetting]
        private string accountIDSetting = string.Empty;
        [WelmeVio.Settings.EncryptedHiddenSetting]
        private string authorizationKeySetting = string.Empty;

        /// <summary>
        /// Loads the stored entry for this id and puts the credential prefix back at once, so
        /// _messageData holds the full request text from here on.
        /// </summary>
        public CMBacklogItem(int id) {
            _id = id;
            LoadSettings();

            _messageData = RestoreAccountInfo(_messageData);
        }

        /// <summary>
        /// Keeps the live message; nothing is rendered or saved until SaveSettings is called.
        /// </summary>
        public CMBacklogItem(BaseMessage message) {
            _id = message.Id;
            _isMessageDiscardable = message.IsDiscardable;
            _message = message;
        }

        public CMBacklogItem(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        /// <summary>
        /// Needs the live message, which only the BaseMessage constructor sets. Renders it with the
        /// current CMServices credentials, records those credentials in the encrypted settings, and
        /// saves the text with the credential prefix removed.
        /// </summary>
        public void SaveSettings() {
            using (Stream stream = new MemoryStream()) {
                using (StreamWriter streamWriter = new StreamWriter(stream)) {
                    CMServices services = new CMServices();
                    accountIDSetting = services.AccountID;
                    authorizationKeySetting = services.AuthorizationKey;

                    _message.WriteToStream(streamWriter, services.AccountID, services.AuthorizationKey, services.OrganizationName);
                    streamWriter.Flush();

                    if (stream.CanSeek) {
                        stream.Seek(0L, SeekOrigin.Begin);
                    }

                    using (StreamReader reader = new StreamReader(stream)) {
                        _messageData = reader.ReadToEnd();
                    }
                }
            }

            _messageData = StripAccountInfo(_messageData);

            SaveSettingsDirectToFile(null);
        }

        public BaseMessage Message {
            get {
                // A live message is returned as is; otherwise a JobBacklogMessage is rebuilt from
                // the saved text.
                if (null != _message) {
                    return _message;
                }

                // RestoreAccountInfo leaves text that already starts with accountID unchanged, so
                // calling it again after the id constructor does not double the prefix.
                _messageData = RestoreAccountInfo(_messageData);
                return new JobBacklogMessage(_messageData, _isMessageDiscardable);
            }
        }

        /// <summary>
        /// Cuts everything before "&amp;productKeys", so
        /// "accountID=a&amp;authKey=k&amp;productKeys=P&amp;request=R" becomes
        /// "&amp;productKeys=P&amp;request=R". Text that does not start with accountID, or lacks
        /// that field, is returned unchanged.
        /// </summary>
        private string StripAccountInfo(string message) {
            if (!message.StartsWith(BaseMessage.AccountIDParameter)) {
                return message;
            }

            int indexOfProductKeyParam = message.IndexOf("&" + BaseMessage.ProductKeysParameter);
            if (indexOfProductKeyParam >= 0) {
                return message.Substring(indexOfProductKeyParam);
            }

            return message;
        }

        private string RestoreAccountInfo(string message) {
            if (message.StartsWith(BaseMessage.AccountIDParameter)) {
                return message;
            }

            // The kept text begins with '&', so prepending "accountID=a&authKey=k" gives back the
            // original layout.
            return BaseMessage.ComposeAccountCredentialPortion(accountIDSetting, authorizationKeySetting) + message;
        }
    }
}
