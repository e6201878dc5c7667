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

            foreach (Type type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (Type service in type.GetInterfaces().Where(i => i.Assembly == assembly && i.Name == "I" + type.Name))
                {
                    // A generic class (Deserializer<T>) binds the open interface (IDeserializer<>).
                    standardKernel.Bind(type.IsGenericTypeDefinition ? service.GetGenericTypeDefinition() : service).To(type);
                }
            }

            standardKernel.Load(new[] { assembly });
            return standardKernel;
        }

        /// <summary>
        /// Types whose own references cannot be loaded on this machine are passed over, and bind
        /// nothing.
        /// </summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
