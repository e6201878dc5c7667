/*
 * Holds one shared set of Azure Blob Storage destination settings: container name, connection
 * string and encryption password. The static constructor builds the single instance, whose base
 * constructor loads saved settings, and then hands the type to StaticSettings.Load. The encryption
 * password is kept only as RSA-encrypted text and is decrypted on each read through the base class
 * helpers.
 */
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Cloud.Imported
{
    /// <summary>
    /// ImportedAzureBlobStorageDestination class that combines cloud hosting configuration and settings for an Azure BlobStorage destination.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.ComplexType)]
    public class ImportedAzureBlobStorageDestination : ImportedCloudDestination
    {
        #region - Fields -

        [NonSetting]
        private static readonly ImportedAzureBlobStorageDestination _instance;

        static ImportedAzureBlobStorageDestination()
        {
            // The instance exists before StaticSettings.Load is called for this type.
            _instance = new ImportedAzureBlobStorageDestination();
            StaticSettings.Load(typeof(ImportedAzureBlobStorageDestination));
        }

        [Setting]
        private string _containerName = string.Empty;

        [EncryptedHiddenSetting]
        private string _connectionString = string.Empty;

        /// <summary>
        /// Holds the encrypted form written by the EncryptionPassword setter.
        /// </summary>
        [EncryptedHiddenSetting]
        private string _encryptionPassword = string.Empty;

        #endregion

        #region - Constructors -

        private ImportedAzureBlobStorageDestination() : base() { }

        public ImportedAzureBlobStorageDestination(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }

        #endregion

        #region - Public properties -

        public static ImportedAzureBlobStorageDestination Instance
        {
            get { return _instance; }
        }

        public string ContainerName
        {
            get { return _containerName; }
            set { _containerName = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string EncryptionPassword
        {
            // An empty stored value comes back as an empty string without any decryption.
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
        /// Adds no steps of its own and passes on the base upgrade result unchanged.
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
