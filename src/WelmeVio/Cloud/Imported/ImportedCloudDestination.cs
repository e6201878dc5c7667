/*
 * Base class for the imported cloud destinations, tying their stored settings to an RSA key
 * container. Each instance gets a new container name when its fields are initialised, and it
 * creates the RSA provider for that container the first time it encrypts or decrypts. Derived
 * properties call RsaEncrypt and RsaDecrypt, which map empty input to an empty string. After
 * deserialization, the settings upgrade check runs.
 */
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace WelmeVio.Cloud.Imported
{
    /// <summary>
    /// Base ImportedCloudDestination class that combines cloud hosting configuration and common functionality.
    /// </summary>
    public abstract class ImportedCloudDestination : SettingsBase
    {
        #region - Constructors -

        /// <summary>
        /// Stored as an encrypted hidden setting, so the name of the key container used for the
        /// secrets is saved with the other settings.
        /// </summary>
        [EncryptedHiddenSetting]
        private readonly System.String _rsaKeyContainerName = RSACryptoServiceHelper.GetNewContainerName();

        /// <summary>
        /// Not serialized, so after deserialization it is null and is rebuilt lazily on first use.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private RSACryptoServiceProvider? _rsaCryptoServiceProvider;

        protected ImportedCloudDestination()
          : base()
        {
            // Loads saved settings as soon as a derived instance is constructed.
            this.LoadSettings();
        }

        protected ImportedCloudDestination(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }

        #endregion

        #region - Public methods -

        public void Load()
        {
            this.LoadSettings();
        }

        public void Save()
        {
            this.SaveSettings();
        }

        #endregion

        /// <summary>
        /// Runs the base deserialization steps first, then the upgrade check in Init.
        /// </summary>
        public override void OnDeserialization(System.Object sender)
        {
            base.OnDeserialization(sender);
            this.Init();
        }

        #region - Private properties -

        private RSACryptoServiceProvider RsaCryptoServiceProvider
        {
            get
            {
                // Creates the provider only on first access and reuses it afterwards.
                return _rsaCryptoServiceProvider
                    ?? (_rsaCryptoServiceProvider = RSACryptoServiceHelper.CreateServiceProvider(_rsaKeyContainerName));
            }
        }

        #endregion

        protected string RsaDecrypt(string text)
        {
            // Null and empty both skip the provider and return an empty string.
            if (!String.IsNullOrEmpty(text))
            {
                return RSACryptoServiceHelper.Decrypt(RsaCryptoServiceProvider, text);
            }
            return String.Empty;
        }

        protected string RsaEncrypt(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                return RSACryptoServiceHelper.Encrypt(RsaCryptoServiceProvider, text);
            }
            return String.Empty;
        }

        #region - Private methods -

        /// <summary>
        /// Called from OnDeserialization.
        /// </summary>
        private void Init()
        {
            this.CheckSettingsUpgrade();
        }

        #endregion
    }
}
