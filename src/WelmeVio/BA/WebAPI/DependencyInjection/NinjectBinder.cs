/*
 * Configures the Ninject kernel for the web API. It first removes every binding the kernel holds
 * for HttpConfiguration. It then maps each service interface to an implementation with Rebind,
 * which replaces any earlier binding for that interface.
 */
using System.Web.Http;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.Marketing;
using WelmeVio.BA.SMS;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.Preferences;
using Ninject.Modules;

namespace WelmeVio.BA.WebAPI.DependencyInjection
{
    public class NinjectBinder : NinjectModule
    {
        public override void Load()
        {
            var bindings = Kernel.GetBindings(typeof(HttpConfiguration));

            foreach (var binding in bindings)
            {
                Kernel.RemoveBinding(binding);
            }

            Kernel.Rebind<IMapperHelper>().ToMethod(context => MapperHelper.Instance);
            // The service's job service and preferences are singletons the kernel cannot construct.
            Kernel.Rebind<IJobService>().ToMethod(context => JobService.Instance);
            Kernel.Rebind<IBasicPreferences>().ToMethod(context => BasicPreferences.GetInstance());
            // Each of these two Rebind calls has its own singleton scope, so IMopManagerApi and
            // IMopManager each resolve to their own MopManager instance.
            Kernel.Rebind<IMopManagerApi>().To<MopManager>().InSingletonScope();
            Kernel.Rebind<IMopManager>().To<MopManager>().InSingletonScope();

            Kernel.Rebind<IEmailManager>().To<EmailManager>().InSingletonScope();
            // No scope is given, so Ninject's default transient scope creates a new SmsSender for
            // each resolution.
            Kernel.Rebind<ISmsSender>().To<SmsSender>();

            Kernel.Rebind<IAttributionSettings>().To<AttributionSettings>().InSingletonScope();
        }
    }

}
