/*
 * Holds the user-facing error texts for cloud connection failures with Azure containers and S3
 * buckets, as public static strings with default English values. The static constructor passes the
 * type to LocalizedSettings.Load. Field initializers run before a static constructor body, so
 * anything Load writes into these fields replaces the defaults. All of this happens before any
 * field is first read.
 */
using WelmeVio.Config;
using WelmeVio.Globalization;

namespace WelmeVio.Cloud
{
	public class Messages
	{
		static Messages()
		{
			LocalizedSettings.Load(typeof(Messages));
		}

		/// <summary>
		/// In this class, exactly the texts with a {0} placeholder carry
		/// LocalizedSettingVerification; the two malformed-key texts have neither. Each of these
		/// texts needs one formatting argument for {0}, and this one ends with two newline
		/// characters.
		/// </summary>
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsGeneralConnectionError = "Error connecting to {0}.\n\n";

		[LocalizedSetting] public static string
			lsAzureExceptionMalformedAccessKey = "The Azure access key is malformed.";
		[LocalizedSetting] public static string
			lsAzureExceptionMalformedConnectionString = "The Azure connection string is malformed.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionInvalidAccountName = "PrineRex could not connect to the Azure container {0}. Please check the account name and your connection to the cloud provider.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionInvalidConnectionStringAccountName = "PrineRex could not connect to the Azure container {0}. Please check the account name in your connection string and your connection to the cloud provider.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionInvalidAccessKey = "PrineRex could not connect to the Azure container {0}. Please check the access key and your connection to the cloud provider.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionInvalidConnectionStringAccountKey = "PrineRex could not connect to the Azure container {0}. Please check the account key in your connection string and your connection to the cloud provider.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionContainerNotFound = "The container {0} does not exist on Azure. Please review the container name and try again.";

		/// <summary>
		/// {0} is the container name. The naming rule stated in the text is only part of the
		/// message and is not checked here.
		/// </summary>
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAzureExceptionContainerNameInvalid = "The container name {0} is malformed. Please ensure that the container name starts with a letter or number, and contains only letters, numbers or dash (-) characters.";

		/// <summary>
		/// The S3 texts take the bucket name as {0}.
		/// </summary>
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAmazonS3ExceptionNoSuchBucket = "PrineRex could not connect to the S3 bucket {0} because specified bucket does not exist.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAmazonS3ExceptionInvalidAccessKeyId = "PrineRex could not connect to the S3 bucket {0} due to invalid credentials. Please enter a valid Access Key ID and Secret Access Key combination.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAmazonS3ExceptionAccessDenied = "PrineRex could not connect to the S3 bucket {0} because access is denied.  Please enter a valid Access Key ID and Secret Access Key combination.";
		[LocalizedSetting] [LocalizedSettingVerification] public static string
			lsAmazonS3ExceptionPermanentRedirect = "PrineRex could not connect to the S3 bucket {0} because selected region is invalid.";
	}
}
