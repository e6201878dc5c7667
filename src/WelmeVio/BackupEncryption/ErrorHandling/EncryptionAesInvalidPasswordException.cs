/*
 * Exception thrown when a supplied password cannot decrypt a stored key; the parameterless
 * constructor uses the localizable default message.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BackupEncryption.ErrorHandling
{
	[Serializable]
	public class EncryptionAesInvalidPasswordException : Exception
	{
		#region Exception message

		[LocalizedSetting]
		private static string lsInvalidPassword = "Supplied password is invalid.";
		#endregion // Exception message

		/// <summary>
		/// Runs once before the first instance is built, so StaticSettings.Load has processed this
		/// type before lsInvalidPassword is read as a message.
		/// </summary>
		static EncryptionAesInvalidPasswordException()
		{
			StaticSettings.Load(typeof(EncryptionAesInvalidPasswordException));
		}

		public EncryptionAesInvalidPasswordException(string message) : base(message)
		{
		}

		public EncryptionAesInvalidPasswordException() : this(lsInvalidPassword)
		{
		}

		/// <summary>
		/// Serialization constructor that lets the Serializable exception be rebuilt from stored
		/// data.
		/// </summary>
		public EncryptionAesInvalidPasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
