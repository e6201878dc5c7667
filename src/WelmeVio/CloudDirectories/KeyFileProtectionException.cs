/*
 * Exception that wraps a failure met while checking the key file in an Amazon S3 bucket, carrying
 * a localizable message.
 */
using WelmeVio.Globalization;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.CloudDirectories
{
	[Serializable]
	public class KeyFileProtectionException : Exception
	{
		/// <summary>
		/// The static constructor passes this type to LocalizedSettings.Load before any instance is
		/// built.
		/// </summary>
		[LocalizedSetting]
		static string lsAmazonKeyFileProtectionError = "An error occurred while checking the key file in the Amazon S3 bucket.  Please ensure that the entered region matches the region of the bucket.";

		static KeyFileProtectionException()
		{
			LocalizedSettings.Load(typeof(KeyFileProtectionException));
		}

		/// <summary>
		/// Create a new KeyFileProtectionException that wraps another exception.
		/// </summary>
		public KeyFileProtectionException(Exception innerException) : base(lsAmazonKeyFileProtectionError, innerException) { }

		/// <summary>
		/// Serialization constructor that restores the base exception state.
		/// </summary>
		public KeyFileProtectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
