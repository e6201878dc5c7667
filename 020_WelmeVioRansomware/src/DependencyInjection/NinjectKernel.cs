using System;
using System.Linq;
using System.Reflection;
using Ninject;

namespace WelmeVio.DependencyInjection
{
    /// <summary>
    /// The kernel shared by the whole process. Each interface is bound to the class named like it
    /// without the leading "I" (IRansomwareDetector to RansomwareDetector); the NinjectBinder
    /// modules of the parts are loaded afterwards, so their Rebind calls replace those bindings.
    /// </summary>
    public static class NinjectKernel
    {
        private static readonly Lazy<IKernel> kernel = new Lazy<IKernel>(CreateKernel);

        public static IKernel Instance => kernel.Value;

        private static IKernel CreateKernel()
        {
            var standardKernel = new StandardKernel();
            Assembly assembly = typeof(NinjectKernel).Assembly;

            foreach (Type type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                foreach (Type service in type.GetInterfaces().Where(i => i.Assembly == assembly && i.Name == "I" + type.Name))
                {
                    standardKernel.Bind(service).To(type);
                }
            }

            standardKernel.Load(new[] { assembly });
            return standardKernel;
        }
    }
}
