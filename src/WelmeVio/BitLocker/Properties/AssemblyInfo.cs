using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.BitLocker.AssemblyInitializer))]
