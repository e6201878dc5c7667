/*
 * Holds one shared set of Amazon S3 destination settings: bucket, URL, region and three secret
 * values. The static constructor builds the single instance, whose base constructor loads saved
 * settings, and then hands the type to StaticSettings.Load. Plain settings are kept as given. The
 * access key id, secret key and encryption password are kept only as RSA-encrypted text through
 * the base class helpers, so each read decrypts and each write encrypts.
 */
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Cloud.Imported
{
    /// <summary>
    /// ImportedAmazonS3Destination class that combines cloud hosting configuration and settings for an Amazon S3 destination.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ComplexType)]
    public class ImportedAmazonS3Destination : ImportedCloudDestination
    {
        #region - Fields -

        /// <summary>
        /// The single shared instance, marked NonSetting so it is not persisted as a setting.
        /// </summary>
        [NonSetting]
        private static readonly ImportedAmazonS3Destination _instance;

        /// <summary>
        /// The instance is created before StaticSettings.Load runs, so it already exists, with its
        /// settings loaded by the base constructor, when that call starts.
        /// </summary>
        static ImportedAmazonS3Destination()
        {
            _instance = new ImportedAmazonS3Destination();
            StaticSettings.Load(typeof(ImportedAmazonS3Destination));
        }

        [Setting]
        private string _bucketName = string.Empty;

        [Setting]
        private string _url = string.Empty;
        [Setting]
        private string _region = string.Empty;

        /// <summary>
        /// Holds the encrypted text written by the AccessKeyId setter, never the plain key.
        /// </summary>
        [EncryptedHiddenSetting]
        private string _accessKeyId = string.Empty;

        [EncryptedHiddenSetting]
        private string _secretAccessKey = string.Empty;

        [EncryptedHiddenSetting]
        private string _encryptionPassword = string.Empty;

        #endregion

        #region - Constructors -

        /// <summary>
        /// Private, so apart from deserialization the only instance is the one made in the static
        /// constructor.
        /// </summary>
        private ImportedAmazonS3Destination() : base() { }

        /// <summary>
        /// Used when the object is rebuilt from serialized data, and passes straight to the base.
        /// </summary>
        public ImportedAmazonS3Destination(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }

        #endregion

        #region - Public properties -

        public static ImportedAmazonS3Destination Instance
        {
            get { return _instance; }
        }


        public string BucketName
        {
            get { return _bucketName; }
            set { _bucketName = value; }
        }

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Region
        {
            get { return _region; }
            set { _region = value; }
        }

        public string AccessKeyId
        {
            // An empty stored value gives an empty string without touching the RSA provider; any
            // other value is decrypted on every read.
            get { return RsaDecrypt(_accessKeyId); }
            set { _accessKeyId = RsaEncrypt(value); }
        }

        public string SecretAccessKey
        {
            get { return RsaDecrypt(_secretAccessKey); }
            set { _secretAccessKey = RsaEncrypt(value); }
        }

        public string EncryptionPassword
        {
            get { return RsaDecrypt(_encryptionPassword); }
            set { _encryptionPassword = RsaEncrypt(value); }
        }

        /// <summary>
        /// Settings version 1, which the base upgrade check compares against.
        /// </summary>
        public override int CurrentSettingsVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// True, so settings are saved again after an upgrade runs.
        /// </summary>
        protected override bool SaveOnSettingsUpgrade
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region - Protected methods -

        /// <summary>
        /// Adds no steps of its own and returns whatever the base upgrade returns.
        /// </summary>
        protected override bool HandleSettingsUpgrade()
        {
            if (base.HandleSettingsUpgrade() == false)
                return false;

            return true;
        }

        #endregion
    }
}
