using System;
using System.Collections.Generic;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// Creates backup engines by their type. Each engine part registers a factory method for its
	/// engine type when its AssemblyInitializer runs; every call creates a new engine.
	/// </summary>
	public class BackupEngineFactory
	{
		private static readonly BackupEngineFactory instance = new BackupEngineFactory();

		private readonly Dictionary<BackupEngineType, Func<BackupEngine>> factoryMethods = new Dictionary<BackupEngineType, Func<BackupEngine>>();

		public static BackupEngineFactory Instance
		{
			get { return instance; }
		}

		public void RegisterBackupEngineFactoryMethod<T>(BackupEngineType engineType, Func<T> factoryMethod) where T : BackupEngine
		{
			lock (this.factoryMethods)
			{
				this.factoryMethods[engineType] = () => factoryMethod();
			}
		}

		public BackupEngine CreateBackupEngine(BackupEngineType engineType)
		{
			Func<BackupEngine> factoryMethod;
			lock (this.factoryMethods)
			{
				if (!this.factoryMethods.TryGetValue(engineType, out factoryMethod))
				{
					throw new ArgumentException(string.Format("No backup engine is registered for the engine type {0}", engineType), "engineType");
				}
			}
			return factoryMethod();
		}
	}
}
