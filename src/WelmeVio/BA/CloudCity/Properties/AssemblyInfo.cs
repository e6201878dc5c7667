using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.BA.CloudCity.AssemblyInitializer))]
