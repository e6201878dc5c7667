/*
 * Hands out the export, import and query services, either from the Ninject kernel or by wiring
 * concrete classes directly, depending on useNinject. With it set to false, each property access
 * builds a new service and its dependencies, including a new WebServiceClient and RsaKeyManager.
 * Kernel lookup failures are logged, with the loader errors of any ReflectionTypeLoadException in
 * the chain, and then rethrown.
 */
using WelmeVio.ConfigTransfer.Management;
using WelmeVio.ConfigTransfer.Web;
using WelmeVio.DependencyInjection;
using WelmeVio.Logging;
using Ninject;
using Ninject.Syntax;
using System;
using System.Reflection;

namespace WelmeVio.ConfigTransfer.Services
{
    public static class ConfigServiceContainer
    {
        public static IConfigExportService ConfigExportService
        {
            get
            {
                if (useNinject)
                {
                    return QueryNinjectInterface<IConfigExportService>();
                }
                else
                {
                    return new ConfigExportService(new TemplateSaver(new WebServiceClient(), new RsaKeyManager()));
                }
            }
        }

        public static IConfigImportService ConfigImportService
        {
            get
            {
                if (useNinject)
                {
                    return QueryNinjectInterface<IConfigImportService>();
                }
                else
                {
                    // Import needs machine information for the decryption key request and export
                    // does not, so only this graph includes MachineInfoFacade.
                    return new ConfigImportService(new TemplateLoader(new WebServiceClient(), new MachineInfoFacade(), new RsaKeyManager()));
                }
            }
        }

        public static IConfigQueryService ConfigQueryService
        {
            get
            {
                if (useNinject)
                {
                    return QueryNinjectInterface<IConfigQueryService>();
                }
                else
                {
                    return new ConfigQueryService();
                }
            }
        }

        private static readonly bool useNinject = false;

        private static T QueryNinjectInterface<T>()
        {
            try
            {
                // The kernel is cast to IResolutionRoot to use Ninject's generic Get.
                return ((IResolutionRoot)NinjectKernel.Instance).Get<T>();
            }
            catch (Exception e)
            {
                LogException(e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Logs the top exception once, then checks it and each inner exception down the chain for
        /// loader exceptions.
        /// </summary>
        private static void LogException(Exception e)
        {
            EventLog.LogError(ErrorLevel.Error, nameof(ConfigServiceContainer), string.Empty, "*** Main exception ***", e);
            LogLoaderExceptions(e);

            var innerException = e.InnerException;
            while (innerException != null)
            {
                LogLoaderExceptions(innerException);
                innerException = innerException.InnerException;
            }
        }

        private static void LogLoaderExceptions(Exception e)
        {
            // Only ReflectionTypeLoadException carries LoaderExceptions; other exception types are
            // passed over.
            var ex = e as ReflectionTypeLoadException;
            if (ex != null)
            {
                foreach (var loadEx in ex.LoaderExceptions)
                {
                    EventLog.LogError(ErrorLevel.Error, nameof(ConfigServiceContainer), string.Empty, "*** Loader exception ***", loadEx);
                }
            }
        }
    }
}
