using WelmeVio.Ransomware.Configuration;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.FileFormats.Validators.Archives;
using WelmeVio.Ransomware.Filters;
using Ninject.Modules;

namespace WelmeVio.Ransomware.DependencyInjection
{
    /// <summary>
    /// Registers bindings that are named or replace existing ones for this module.
    /// </summary>
    public class NinjectBinder : NinjectModule
    {
        public const string PreRuleFilterName = "PreRuleFilter";

        #region NinjectModule Members

        /// <summary>
        /// Loads the module into the kernel.
        /// </summary>
        public override void Load()
        {
            // The pre-rule filter is bound by name.
            Kernel.Bind<IRuleFilter>().To<PreRuleFilter>().Named(PreRuleFilterName);

            // The application configuration is stored in a singleton object.
            Kernel.Rebind<IConfigurationProvider>().To<ConfigurationProvider>().InSingletonScope();

            // The logging facade is a per-process singleton.
            Kernel.Rebind<ILoggingFacade>().To<LoggingFacade>().InSingletonScope();

            // The ZipFileFormatValidator is instantiated only once per process.
            Kernel.Rebind<ZipFileFormatValidator>().To<ZipFileFormatValidator>().InSingletonScope();
        }

        #endregion
    }
}
