using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.BA.BackupVerification.AssemblyInitializer))]
