using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.BA.Core.AssemblyInitializer))]
