using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.BA.BackupEngines.AssemblyInitializer))]
