using System;
using System.Collections.Generic;
using WelmeVio.FileCatalogue.BackupManagement;

namespace WelmeVio.BA.BackupVerification
{
	/// <summary>
	/// Creates the verifier that checks a backup made by a given kind of engine. The engine parts
	/// register a factory method for each kind they can verify; every call creates a new verifier.
	/// </summary>
	public class BackupVerifierFactory
	{
		private static readonly BackupVerifierFactory instance = new BackupVerifierFactory();

		private readonly Dictionary<BackupEngineType, Func<IBackupVerifier>> factoryMethods = new Dictionary<BackupEngineType, Func<IBackupVerifier>>();

		public static BackupVerifierFactory Instance
		{
			get { return instance; }
		}

		public void RegisterBackupVerifierFactoryMethod(BackupEngineType engineType, Func<IBackupVerifier> factoryMethod)
		{
			lock (this.factoryMethods)
			{
				this.factoryMethods[engineType] = factoryMethod;
			}
		}

		/// <summary>
		/// Null when no verifier is registered for the engine type: such backups can't be verified.
		/// </summary>
		public IBackupVerifier CreateBackupVerifier(BackupEngineType engineType)
		{
			Func<IBackupVerifier> factoryMethod;
			lock (this.factoryMethods)
			{
				if (!this.factoryMethods.TryGetValue(engineType, out factoryMethod))
				{
					return null;
				}
			}
			return factoryMethod();
		}
	}
}
