using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.RalledexDestination.AssemblyInitializer))]
