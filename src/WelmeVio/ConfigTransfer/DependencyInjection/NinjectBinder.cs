/*
 * Ninject module whose Load registers no bindings, so it adds nothing to a kernel.
 */
using WelmeVio.DependencyInjection;
using Ninject.Modules;

namespace WelmeVio.ConfigTransfer.DependencyInjection
{
    public class NinjectBinder : NinjectModule
    {
        public override void Load()
        {
        }
    }
}
