using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace WelmeVio.Security.ProtectedConsole
{
	/// <summary>
	/// Represents used password.
	/// </summary>
	public class LockData
	{
		/// <summary>
		/// Defaults are empty arrays and strings rather than null, and DateTime.MinValue means no
		/// attempt has been recorded. The counters start at zero.
		/// </summary>
		public LockData()
		{
			Version = CurrentVersion;
			HashSalt = new Byte[0];
			PasswordHash = new Byte[0];
			PasswordHint = "";
			LastAttemptAt = DateTime.MinValue;
			LastAttemptUser = "";
			RecoveryEmail = "";
		}

		/// <summary>
		/// Stored with each record so that older hashing versions can be recognised apart from the
		/// current one.
		/// </summary>
		public const int CurrentVersion = 1;

		/// <summary>
		/// Hashing version, used to prevent anyone tricking the system to accept passwords hashed by using old buggy hashing software.
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// A random value, used to prevent any attempts of using a lookup table.
		/// </summary>
		public byte[] HashSalt { get; set; }

		/// <summary>
		/// A hash of the lock password and <see cref="HashSalt"/>.
		/// </summary>
		public byte[] PasswordHash { get; set; }

		/// <summary>
		/// Optional reminder for weakly memorized one-password passwords.
		/// </summary>
		public string PasswordHint { get; set; }

		/// <summary>
		/// Number of attempts, keeps growing with every new invalid attempt.
		/// </summary>
		public int AttemptsCount { get; set; }

		/// <summary>
		/// Number of waiting periods, keeps growing with every locked period.
		/// </summary>
		public int WaitingPeriodsCount { get; set; }

		/// <summary>
		/// Date of the last attempt.
		/// </summary>
		public DateTime LastAttemptAt { get; set; }

		/// <summary>
		/// Username used in the last attempt.
		/// </summary>
		public string LastAttemptUser { get; set; }

		/// <summary>
		/// User's email, used to recover a forgotten password.
		/// </summary>
		public string RecoveryEmail { get; set; }
	}
}
