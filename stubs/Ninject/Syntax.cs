// Stands in for Ninject (the dependency-injection container; no package registry serves it here):
// the binding syntax and resolution root this tree calls.
using System;
using Ninject.Activation;
using Ninject.Planning.Bindings;

namespace Ninject.Syntax
{
    public interface IResolutionRoot
    {
        /// <summary>Resolves the service, honouring a binding name; null when optional and nothing fits.</summary>
        object Resolve(Type service, string name, bool optional);
    }

    public interface IBindingRoot
    {
        IBindingToSyntax<T> Bind<T>();
        IBindingToSyntax<object> Bind(Type service);
        IBindingToSyntax<T> Rebind<T>();
        void AddBinding(IBinding binding);
        void RemoveBinding(IBinding binding);
    }

    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation);
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingWhenInNamedWithOrOnSyntax<T> Named(string name);
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding binding;

        public BindingBuilder(Binding binding)
        {
            this.binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation)
        {
            binding.Implementation = implementation;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            binding.Method = context => method(context);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> Named(string name)
        {
            binding.Name = name;
            return this;
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Planning.Bindings
{
    public interface IBinding
    {
        Type Service { get; }
        string Name { get; }
    }

    internal class Binding : IBinding
    {
        public Binding(Type service)
        {
            Service = service;
            Implementation = service;
        }

        public Type Service { get; }
        public string Name { get; set; }
        public Type Implementation { get; set; }
        public Func<IContext, object> Method { get; set; }
        public bool Singleton { get; set; }

        // Filled on first activation when Singleton is set.
        public object Instance { get; set; }
    }
}
