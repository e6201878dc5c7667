/*
 * Keeps the connection settings for an imported WebDAV destination in one shared machine-scoped
 * instance: container name, server URL, user name, the SSL-warning flag and two passwords. The
 * static constructor creates the instance and then calls StaticSettings.Load on the type. Plain
 * fields are read and written directly. Both password properties pass through RsaEncrypt on set
 * and RsaDecrypt on get, so their backing fields hold only the encrypted form. Settings version is
 * 1, and upgrades defer to the base class.
 */
using WelmeVio.Settings;
using System;

namespace WelmeVio.Cloud.Imported
{
    [Serializable]
    [ClassSetting(ClassSectionType.Machine)]
    public class ImportedWebDAVDestination:ImportedCloudDestination
    {
        [NonSetting]
        static readonly ImportedWebDAVDestination _instance;
        static ImportedWebDAVDestination()
        {
            _instance = new ImportedWebDAVDestination();
            StaticSettings.Load(typeof(ImportedWebDAVDestination));
        }

        /// <summary>
        /// String settings start as empty strings, so values that were never loaded read as empty
        /// rather than null.
        /// </summary>
        [Setting]
        string _containerName = string.Empty;
        [Setting]
        string _serverUrl = string.Empty;
        [Setting]
        string _userName = string.Empty;
        /// <summary>
        /// Holds the RsaEncrypt output, not plain text; assign through Password rather than writing
        /// this field directly.
        /// </summary>
        [EncryptedHiddenSetting]
        string _password = string.Empty;
        [EncryptedHiddenSetting]
        string _encryptionPassword = string.Empty;
        [Setting]
        bool _ignoreSslWarnings;

        /// <summary>
        /// Private, so outside deserialization the only instance is the one the static constructor
        /// creates.
        /// </summary>
        ImportedWebDAVDestination()
            : base()
        {
        }
        public ImportedWebDAVDestination(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context)
                                              :
                                              base(info, context)
        {
        }
        public static ImportedWebDAVDestination Instance
        {
            get { return _instance; }
        }
        public string ContainerName
        {
            get { return _containerName; }
            set { _containerName = value; }
        }

        public string ServerUrl
        {
            get { return _serverUrl; }
            set { _serverUrl = value; }
        }

        public bool IgnoreSslWarnings
        {
            get { return _ignoreSslWarnings; }
            set { _ignoreSslWarnings = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string Password
        {
            // Each read decrypts again; the plain text is never cached in a field.
            get { return RsaDecrypt(_password); }
            set { _password = RsaEncrypt(value); }
        }
        public string EncryptionPassword
        {
            get { return RsaDecrypt(_encryptionPassword); }
            set { _encryptionPassword = RsaEncrypt(value); }
        }
        public override int CurrentSettingsVersion
        {
            get
            { return 1; }
        }
        protected override bool SaveOnSettingsUpgrade
        {
            get { return true; }
        }
        protected override bool HandleSettingsUpgrade()
        {
            return base.HandleSettingsUpgrade();
        }
    }
}
