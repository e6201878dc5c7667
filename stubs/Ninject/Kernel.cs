// Stands in for Ninject (the dependency-injection container; no package registry serves it here):
// the kernel, modules and resolution calls this tree makes. Bindings map a service to a type, a
// method or a singleton; unbound concrete classes bind to themselves; constructors get their
// arguments injected by reflection, the longest constructor whose arguments can all be resolved
// winning; [Named] on a parameter picks the binding of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IResolutionRoot, IBindingRoot
    {
        IEnumerable<IBinding> GetBindings(Type service);
        void Load(params INinjectModule[] modules);
        void Load(IEnumerable<Assembly> assemblies);
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class NamedAttribute : Attribute
    {
        public NamedAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly List<Binding> bindings = new List<Binding>();
        private readonly object sync = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            Load(modules);
        }

        IKernel IContext.Kernel => this;

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }

        public IBindingToSyntax<object> Bind(Type service)
        {
            var binding = new Binding(service);
            AddBinding(binding);
            return new BindingBuilder<object>(binding);
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            lock (sync)
            {
                bindings.RemoveAll(b => b.Service == typeof(T));
            }
            return Bind<T>();
        }

        public void AddBinding(IBinding binding)
        {
            lock (sync)
            {
                bindings.Add((Binding)binding);
            }
        }

        public void RemoveBinding(IBinding binding)
        {
            lock (sync)
            {
                bindings.Remove((Binding)binding);
            }
        }

        public IEnumerable<IBinding> GetBindings(Type service)
        {
            lock (sync)
            {
                return bindings.Where(b => b.Service == service).ToList();
            }
        }

        public void Load(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        /// <summary>
        /// Loads every public module class with a parameterless constructor in the assemblies; types
        /// that cannot be loaded (their own references missing) are passed over.
        /// </summary>
        public void Load(IEnumerable<Assembly> assemblies)
        {
            Load(assemblies.SelectMany(LoadableTypes)
                .Where(t => t.IsPublic && typeof(INinjectModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (INinjectModule)Activator.CreateInstance(t))
                .ToArray());
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public object Resolve(Type service, string name, bool optional)
        {
            object instance;
            string problem = TryResolve(service, name, new Stack<Type>(), out instance);
            if (problem == null || optional)
            {
                return instance;
            }
            throw new ActivationException($"Error activating {service.FullName}: {problem}");
        }

        private string TryResolve(Type service, string name, Stack<Type> path, out object instance)
        {
            instance = null;
            List<Binding> matching;
            lock (sync)
            {
                matching = bindings.Where(b => b.Service == service && (name == null || b.Name == name)).ToList();
                if (matching.Count == 0 && service.IsGenericType)
                {
                    // An open generic binding (IFoo<> to Foo<>) serves every closed form of IFoo<>.
                    Type definition = service.GetGenericTypeDefinition();
                    matching = bindings.Where(b => b.Service == definition && (name == null || b.Name == name))
                        .Select(b => new Binding(service) { Name = b.Name, Implementation = b.Implementation.MakeGenericType(service.GetGenericArguments()) })
                        .ToList();
                }
            }

            if (matching.Count > 1)
            {
                return "more than one matching binding is available";
            }

            Binding binding = matching.FirstOrDefault();
            if (binding == null)
            {
                if (name != null || !IsSelfBindable(service))
                {
                    return name == null ? "no matching binding is available" : $"no binding named '{name}' is available";
                }
                binding = new Binding(service);
            }

            if (binding.Method != null)
            {
                instance = binding.Method(this);
                return null;
            }

            if (binding.Singleton)
            {
                lock (binding)
                {
                    if (binding.Instance == null)
                    {
                        object created;
                        string problem = Activate(binding.Implementation, path, out created);
                        if (problem != null)
                        {
                            return problem;
                        }
                        binding.Instance = created;
                    }
                    instance = binding.Instance;
                    return null;
                }
            }

            return Activate(binding.Implementation, path, out instance);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string);
        }

        private string Activate(Type implementation, Stack<Type> path, out object instance)
        {
            instance = null;
            if (path.Contains(implementation))
            {
                return $"cyclical dependency through {implementation.FullName}";
            }

            path.Push(implementation);
            try
            {
                string problem = $"{implementation.FullName} has no public constructor";
                foreach (var constructor in implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var parameters = constructor.GetParameters();
                    var arguments = new object[parameters.Length];
                    problem = null;
                    for (int ix = 0; ix < parameters.Length && problem == null; ix++)
                    {
                        string parameterName = parameters[ix].GetCustomAttribute<NamedAttribute>()?.Name;
                        problem = TryResolve(parameters[ix].ParameterType, parameterName, path, out arguments[ix]);
                        if (problem != null && parameters[ix].HasDefaultValue)
                        {
                            arguments[ix] = parameters[ix].DefaultValue;
                            problem = null;
                        }
                        else if (problem != null)
                        {
                            problem = $"parameter {parameters[ix].Name} of {implementation.FullName}: {problem}";
                        }
                    }

                    if (problem == null)
                    {
                        try
                        {
                            instance = constructor.Invoke(arguments);
                        }
                        catch (TargetInvocationException e)
                        {
                            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                        return null;
                    }
                }
                return problem;
            }
            finally
            {
                path.Pop();
            }
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root)
        {
            return (T)root.Resolve(typeof(T), null, false);
        }

        public static object Get(this IResolutionRoot root, Type service)
        {
            return root.Resolve(service, null, false);
        }

        public static object TryGet(this IResolutionRoot root, Type service)
        {
            return root.Resolve(service, null, true);
        }
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();
    }
}
