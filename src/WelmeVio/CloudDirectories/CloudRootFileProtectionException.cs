using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Text;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Represents an error that occurred while checking a root file in the cloud container
    /// </summary>
    [Serializable]
    public class CloudRootFileProtectionException : Exception
    {
        /// <summary>
        /// Text of error message: An error occurred while checking the {0} file in the cloud container. Please contact support for assistance.
        /// </summary>
        [LocalizedSetting()]
        [LocalizedSettingVerification(1)]
        static string lsCloudRootFileProtectionError = "An error occurred while checking the {0} file in the cloud container. Please contact support for assistance.";

        static CloudRootFileProtectionException()
        {
            // Loads the localized text into the static field once, before any instance builds its
            // message.
            LocalizedSettings.Load(typeof(CloudRootFileProtectionException));
        }

        /// <summary>
        /// Initializes a new instance of the WelmeVio.CloudDirectories.CloudRootFileProtectionException class.
        /// </summary>
        /// <param name="objectName">name of the root file of object of failure</param>
        public CloudRootFileProtectionException(string objectName) : base(lsCloudRootFileProtectionError.FormatWith(objectName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the WelmeVio.CloudDirectories.CloudRootFileProtectionException class.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public CloudRootFileProtectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
