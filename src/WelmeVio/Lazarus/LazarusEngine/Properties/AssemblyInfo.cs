using WelmeVio.Core;

[assembly: DynamicInitialization(typeof(WelmeVio.Lazarus.LazarusEngine.AssemblyInitializer))]
