using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.VHDContainer.AssemblyInitializer))]
