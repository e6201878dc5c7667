using System;
using System.Collections.Generic;
using System.Reflection;
using WelmeVio.Logging;

namespace WelmeVio.Core
{
    /// <summary>
    /// Specifies the fully qualified type name of the assembly class that should be used to carry
    /// out initialization of an assembly once loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DynamicInitializationAttribute : Attribute
    {
        private Type _assemblyInitializer;
        public Type AssemblyInitializer
        {
            get { return _assemblyInitializer; }
        }

        public DynamicInitializationAttribute(Type assemblyInitializer)
        {
            _assemblyInitializer = assemblyInitializer;
        }
    }

    /// <summary>
    /// Static class to control initialization of assemblies that have the DynamicInitializationAttribute defined
    /// </summary>
    /// <remarks>
    /// We need a way, especially for plugin assemblies, to generically initialize them so that other code within
    /// the project do not (possibly) cause a build error (due to circular reference). E.g. if we implement
    /// initialization within the plugin code itself, the WPF project would have to have a reference to it too,
    /// as well as the WindowsFormsApplication assembly - or at least the project files (where we would then
    /// have to define the reference).
    /// </remarks>
    public static class DynamicInitializer
    {

        /// <summary>
        /// The handler is attached before the already-loaded assemblies are scanned, so an assembly
        /// loaded in between can be initialized twice; initializers must tolerate repeat calls.
        /// </summary>
        static DynamicInitializer()
        {
            // Keep track of assemblies as they get loaded.
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);

            // Deal with previously loaded assemblies.
            InitializeLoadedAssemblies();
        }

        private static bool _initialized = false;
        private static bool _initializing = false;
        private static object _lock = new object();

        /// <summary>
        /// Calling this makes sure the static constructor has run.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Loads and initializes the assembly files returned by GetAssemblyNames.
        /// </summary>
        public static void InitializeFiles()
        {
            // Multiple threads can cause Initialize to be called.
            // Check here in an optimistic way: if we don't need to do anything
            // then we can ignore the lock and just proceed quickly.
            if (_initialized || _initializing)
                return;

            lock (_lock) // Note: Locking inside initialized check to avoid lock contention.
            {
                // A re-entrant call on the same thread passes the lock, so this flag is what stops
                // recursion.
                _initializing = true;
                try
                {
                    IList<string> assemblyNames = GetAssemblyNames();

                    foreach (string assemblyName in assemblyNames)
                    {
                        try
                        {
                            // LoadFrom raises AssemblyLoad, whose handler initializes the
                            // assembly; TryInitializeAssembly then runs it again on the same
                            // assembly.
                            Assembly assembly = Assembly.LoadFrom(assemblyName);
                            TryInitializeAssembly(assembly);
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogUnhandledException("DynamicInitializer", "1", ex);
                        }
                    }

                    // Set even if some files failed, so failed files are not retried.
                    _initialized = true;
                }
                finally
                {
                    _initializing = false;
                }
            }
        }

        /// <summary>
        /// E.g. initialization when using WelmeVio.Software dynamic assembly loading
        /// </summary>
        private static void InitializeLoadedAssemblies()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            lock (_lock)
            {
                foreach (Assembly assembly in assemblies)
                {
                    TryInitializeAssembly(assembly);
                }
            }
        }

        /// <summary>
        /// Returns a list of file names (not assembly names) to treat as the assemblies to initialize.
        /// </summary>
        /// <returns></returns>
        private static IList<string> GetAssemblyNames()
        {
            // Keep names in low-coupling order.
            // If an assembly depends on previously loaded one, it may fail (may crash in initialization call).
            string[] assemblyNames = new string[]
            {
                "WelmeVio.BA.BackupEngines.dll",
            };

            return assemblyNames;
        }

        /// <summary>
        /// Initializes a single assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns>Did the passed in assembly support dynamic loading.</returns>
        private static bool TryInitializeAssembly(Assembly assembly)
        {
            // Every attribute is used (the parts built into one assembly each name their own
            // initializer); the initializer type needs a public parameterless constructor and must
            // implement IDynamicInitializer, otherwise the failure is logged and false is returned.
            bool assemblyCanBeInitialized = false;

            try
            {
                object[] o = assembly.GetCustomAttributes(typeof(DynamicInitializationAttribute), false);
                foreach (DynamicInitializationAttribute da in o)
                {
                    if (da != null)
                    {
                        Type initializerType = da.AssemblyInitializer;
                        IDynamicInitializer initializer = (IDynamicInitializer)Activator.CreateInstance(initializerType);
                        if (initializer != null)
                        {
                            initializer.Initialize();
                            assemblyCanBeInitialized = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogUnhandledException("DynamicInitializer", "2", ex);
            }

            return assemblyCanBeInitialized;
        }

        /// <summary>
        /// Handles the AppDomain.Assemblyload event.
        /// </summary>
        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Runs on whichever thread loads the assembly, under the shared lock, so an
            // initializer that waits on another thread's load can deadlock.
            lock (_lock)
            {
                TryInitializeAssembly(args.LoadedAssembly);
            }
        }
    }
}
