// Stands in for Ninject (not served here): StandardKernel with Bind<T>().To<TImpl>() and Get(Type).
// Get builds through the public constructor with the most parameters that it can all resolve
// (bound types, or concrete classes it can build itself), a new instance each time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ninject
{
    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
    }

    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        object Get(Type service);
    }

    public class StandardKernel : IKernel
    {
        readonly Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();

        class Binding<T> : IBindingToSyntax<T>
        {
            public StandardKernel Kernel;
            public void To<TImplementation>() where TImplementation : T { Kernel.bindings[typeof(T)] = typeof(TImplementation); }
        }

        public IBindingToSyntax<T> Bind<T>() { return new Binding<T> { Kernel = this }; }

        public object Get(Type service)
        {
            var ctor = Constructor(service, new HashSet<Type>());
            if (ctor == null) throw new InvalidOperationException("Error activating " + service.Name + ": no constructor whose parameters can all be resolved.");
            return ctor.Invoke(ctor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        ConstructorInfo Constructor(Type service, HashSet<Type> building)
        {
            Type type;
            if (!bindings.TryGetValue(service, out type)) type = service;
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || !building.Add(type)) return null;
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => Constructor(p.ParameterType, building) != null));
            building.Remove(type);
            return ctor;
        }
    }
}
